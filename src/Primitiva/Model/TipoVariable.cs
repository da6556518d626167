/*
 * Describes a variable type by name, prefix, table, selector field and timestamps.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Primitiva.Model
{
  [Serializable]
  public class TipoVariable
  {
    /// <summary>
    /// Marks id as the key property through DataAnnotations; of the timestamps, only
    /// fechaEliminacion may be null.
    /// </summary>
    [Key]
    public int id { get; set; }
    public string nombre { get; set; }
    public string prefijo { get; set; }
    public string tabla { get; set; }
    public string campoSelector { get; set; }
    public DateTime fechaCreacion { get; set; }
    public DateTime fechaModificacion { get; set; }
    public DateTime? fechaEliminacion { get; set; }
  }
}
