/*
 * Describes one parameter by id, name and description, as listed in TipoNodoFullItem.fields.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class ParametroResponse
  {
    public int id { get; set; }
    public string nombre { get; set; }
    public string descripcion { get; set; }
  }
}
