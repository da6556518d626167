/*
 * Entity row for a template: its markup, mock JSON, type and timestamps. A non-null
 * fechaEliminacion marks the template as deleted; the row itself stays.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Primitiva.Model
{
  [Serializable]
  public class Template
  {
    [Key]
    public int id { get; set; }
    public int? idTemplateOriginal { get; set; }
    public string titulo { get; set; }
    public string descripcion { get; set; }
    public string nombre { get; set; }
    public string template { get; set; }
    public string jsonMock { get; set; }
    public string tipoTemplate { get; set; }
    public DateTime fechaCreacion { get; set; }
    public DateTime fechaModificacion { get; set; }
    public DateTime? fechaEliminacion { get; set; }
  }
}
