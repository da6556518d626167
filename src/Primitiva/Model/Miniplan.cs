/*
 * Groups the NodeMiniplan list of one operation; idProducto may be null, but idOperacion cannot.
 */
using System.Collections.Generic;
namespace Primitiva.Model
{
  public class Miniplan
  {
    public int idOperacion { get; set; }
    public int? idProducto { get; set; }
    public List<NodeMiniplan> nodos { get; set; }
  }
}
