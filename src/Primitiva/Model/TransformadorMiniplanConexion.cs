/*
 * Carries only a formula string, used as the condition of a ConexionMiniplan.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class TransformadorMiniplanConexion
  {
    public string formula { get; set; }
  }
}
