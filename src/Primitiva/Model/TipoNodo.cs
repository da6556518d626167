/*
 * Entity row for a node type: its display and functional type names and the colours GetFlowHelper
 * copies onto every node built from its items. Deletion is a timestamp.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Primitiva.Model
{
  [Serializable]
  public class TipoNodo
  {
    [Key]
    public int id { get; set; }
    public string nombre { get; set; }
    public string titulo { get; set; }
    public string imagen { get; set; }
    public string tipoNodo { get; set; }
    public string tipoNodoFuncional { get; set; }
    public string colorFrente { get; set; }
    public string colorFondo { get; set; }
    public DateTime fechaCreacion { get; set; }
    public DateTime fechaModificacion { get; set; }
    public DateTime? fechaEliminacion { get; set; }
  }
}
