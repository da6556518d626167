/*
 * Entity row for one parameter of a template, with its data type and INPUT or OUTPUT kind. It may
 * also point to a containing parameter or a related template. A set fechaEliminacion marks it
 * deleted.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Primitiva.Model
{
  [Serializable]
  public class TemplateParametro
  {
    [Key]
    public int id { get; set; }
    public int idTemplate { get; set; }
    public int? idParametroContenedor { get; set; }
    public string nombre { get; set; }
    public string descripcion { get; set; }
    public int idTipoDato { get; set; }
    public string tipoParametro { get; set; }
    public string valor { get; set; }
    public int? idTemplateRelacionado { get; set; }
    public DateTime fechaCreacion { get; set; }
    public DateTime fechaModificacion { get; set; }
    public DateTime? fechaEliminacion { get; set; }
  }
}
