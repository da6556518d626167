/*
 * Describes a transformation for one operation by type, source and destination values and a
 * formula, with id marked as the key property.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Primitiva.Model
{
  [Serializable]
  public class Transformador
  {
    [Key]
    public int id { get; set; }
    public int idOperacion { get; set; }
    public string tipoTransformacion { get; set; }
    public string valorOrigen { get; set; }
    public string valorDestino { get; set; }
    public string formula { get; set; }
    /// <summary>
    /// Unlike the DateTime timestamps in the other model types, these three are plain strings, so
    /// assigning them parses no date.
    /// </summary>
    public string fechaCreacion { get; set; }
    public string fechaModificacion { get; set; }
    public string fechaEliminacion { get; set; }
  }
}
