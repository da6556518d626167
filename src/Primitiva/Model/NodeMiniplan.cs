/*
 * Describes one node of a Miniplan by its identity, functional type, optional ids, iteration field
 * and script, plus its parameters, its PrimitivaMiniplan and its outgoing ConexionMiniplan list.
 */
using System;
using System.Collections.Generic;
namespace Primitiva.Model
{
  [Serializable]
  public class NodeMiniplan
  {
    public string id { get; set; }
    public string nombre { get; set; }
    public string nombreTemplate { get; set; }
    public string tipoNodoFuncional { get; set; }
    public int? transitorio { get; set; }
    public int? idPrimitiva { get; set; }
    public int? idTemplate { get; set; }
    public int? idOperacionDestino { get; set; }
    public string campoIteracion { get; set; }
    public string script { get; set; }
    /// <summary>
    /// These three members have no initializers, so they stay null on a new instance until set.
    /// </summary>
    public List<TransformadorMiniplan> parametros { get; set; }
    public PrimitivaMiniplan primitiva { get; set; }
    public List<ConexionMiniplan> conexiones { get; set; }
  }
}
