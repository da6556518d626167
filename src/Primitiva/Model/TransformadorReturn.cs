/*
 * Carries a transformation of one operation by type, source and destination values and formula,
 * without the timestamps that Transformador has.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class TransformadorReturn
  {
    public int id { get; set; }
    public int idOperacion { get; set; }
    public string tipoTransformacion { get; set; }
    public string valorOrigen { get; set; }
    public string valorDestino { get; set; }
    public string formula { get; set; }
  }
}
