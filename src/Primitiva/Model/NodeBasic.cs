/*
 * Describes a node by id and type string, placed by a Position and carrying a NodeBasicData
 * payload.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class NodeBasic
  {
    public string id { get; set; }
    public Position position { get; set; }
    public string type { get; set; }
    public NodeBasicData data { get; set; }
  }
}
