/*
 * Entity row for a catalogue item under a node type. When its tipoNodo and tipoNodoFuncional are
 * set, GetFlowHelper uses them over the parent type's. The item may point to a primitive or a
 * template.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Primitiva.Model
{
  [Serializable]
  public class TipoNodoItem
  {
    [Key]
    public int id { get; set; }
    public int idTipoNodo { get; set; }
    public string nombre { get; set; }
    public string titulo { get; set; }
    public string descripcion { get; set; }
    public string tipoNodo { get; set; }
    public string tipoNodoFuncional { get; set; }
    public int? idPrimitiva { get; set; }
    public int? idTemplate { get; set; }
    public DateTime fechaCreacion { get; set; }
    public DateTime fechaModificacion { get; set; }
    public DateTime? fechaEliminacion { get; set; }
  }
}
