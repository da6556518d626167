/*
 * Edge of a flow as sent to the editor, linking two node guids with a type and data.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class ConexionBasic
  {
    public string id { get; set; }
    public string source { get; set; }
    public string target { get; set; }
    public string type { get; set; }
    public ConexionBasicData data { get; set; }
  }
}
