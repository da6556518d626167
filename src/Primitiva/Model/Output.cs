/*
 * Describes one output by name, description and data type string.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class Output
  {
    public string nombre { get; set; }
    public string descripcion { get; set; }
    public string tipoDato { get; set; }
  }
}
