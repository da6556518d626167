/*
 * Describes a data type with an ordering value, a name, a primitive type and timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Primitiva.Model
{
  [Serializable]
  public class TipoDato
  {
    /// <summary>
    /// Marks id as the key property through DataAnnotations.
    /// </summary>
    [Key]
    public int id { get; set; }
    public int orden { get; set; }
    public string nombre { get; set; }
    public string tipoPrimitivo { get; set; }
    public DateTime fechaCreacion { get; set; }
    public DateTime fechaModificacion { get; set; }
    public DateTime? fechaEliminacion { get; set; }
  }
}
