/*
 * Describes one parameter of a NodeMiniplan with its parent, type, primitive data type,
 * transformation type, source and destination values and formula.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class TransformadorMiniplan
  {
    public int id { get; set; }
    /// <summary>
    /// The only nullable member here; id always holds a value.
    /// </summary>
    public int? idParametroContenedor { get; set; }
    public string padre { get; set; }
    public string nombre { get; set; }
    public string tipoParametro { get; set; }
    public string tipoDatoPrimitivo { get; set; }
    public string tipoTransformacion { get; set; }
    public string valorOrigen { get; set; }
    public string valorDestino { get; set; }
    public string formula { get; set; }
  }
}
