/*
 * Describes an outgoing connection of a miniplan node by target and type, with a formula-only
 * condition object.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class ConexionMiniplan
  {
    public string target { get; set; }
    public string tipoConexion { get; set; }
    public TransformadorMiniplanConexion condicion { get; set; }
  }
}
