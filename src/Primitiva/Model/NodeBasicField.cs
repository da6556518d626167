/*
 * Names one parameter of a node by id and idParametro, with its value held as a
 * TransformadorReturn rather than a plain string.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class NodeBasicField
  {
    public int id { get; set; }
    public int idParametro { get; set; }
    public string descripcion { get; set; }
    public string nombre { get; set; }
    public TransformadorReturn value { get; set; }
  }
}
