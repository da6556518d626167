/*
 * Describes the primitive a miniplan node calls: method, url, DO and UNDO actions, body template,
 * timing, retries, response condition and monitor.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class PrimitivaMiniplan
  {
    public int idPrimitiva { get; set; }
    public string metodo { get; set; }
    public string url { get; set; }
    public string accionPrimitivaDO { get; set; }
    public string accionPrimitivaUNDO { get; set; }
    public string templateBodyJson { get; set; }
    /// <summary>
    /// Non-nullable, so an unset value is 0; the two retry fields below are nullable and stay null
    /// instead.
    /// </summary>
    public int tiempoEsperaMilisegundos { get; set; }
    public int? reintentos { get; set; }
    public int? tiempoEsperaReintentos { get; set; }
    public string condicionRespuesta { get; set; }
    public string monitor { get; set; }
    public int frecuenciaMilisegundos { get; set; }
  }
}
