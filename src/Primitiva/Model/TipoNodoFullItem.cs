/*
 * Describes one node type variant tied to a group by idTipoNodo, with optional primitive, template
 * and transitorio ids and a ParametroResponse list in fields.
 */
using System;
using System.Collections.Generic;
namespace Primitiva.Model
{
  [Serializable]
  public class TipoNodoFullItem
  {
    public int id { get; set; }
    public int idTipoNodo { get; set; }
    public string nombre { get; set; }
    public string titulo { get; set; }
    public string descripcion { get; set; }
    public string tipoNodo { get; set; }
    public string tipoNodoFuncional { get; set; }
    public int? idPrimitiva { get; set; }
    public int? idTemplate { get; set; }
    public int? transitorio { get; set; }
    public List<ParametroResponse> fields { get; set; }
  }
}
