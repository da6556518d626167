/*
 * Holds the data of a NodeBasic: names, label and colors, type identifiers, optional links by
 * nullable ids, an annotation, an iteration field, a script and a list of NodeBasicField
 * parameters.
 */
using System;
using System.Collections.Generic;
namespace Primitiva.Model
{
  [Serializable]
  public class NodeBasicData
  {
    public int idTipo { get; set; }
    public string tipoNodo { get; set; }
    public string tipoNodoFuncional { get; set; }
    public string nombreOriginal { get; set; }
    public string nombre { get; set; }
    public string bgColor { get; set; }
    public string fontColor { get; set; }
    /// <summary>
    /// idPrimitiva, idTemplate, transitorio and idOperacionDestino are nullable, so an absent value
    /// is null rather than 0; idTipo always holds a value.
    /// </summary>
    public int? idPrimitiva { get; set; }
    public int? idTemplate { get; set; }
    public int? transitorio { get; set; }
    public string descripcion { get; set; }
    public string label { get; set; }
    public List<NodeBasicField> fields { get; set; }
    public string anotacion { get; set; }
    public string campoIteracion { get; set; }
    public string script { get; set; }
    public int? idOperacionDestino { get; set; }
  }
}
