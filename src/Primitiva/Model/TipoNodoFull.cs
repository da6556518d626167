/*
 * Describes a node type group with titles, image, colors and functional type, and holds its
 * variants as TipoNodoFullItem entries under tipos; TipoNodoResponse.value lists these groups.
 */
using System;
using System.Collections.Generic;
namespace Primitiva.Model
{
  [Serializable]
  public class TipoNodoFull
  {
    public int id { get; set; }
    public string nombre { get; set; }
    public string titulo { get; set; }
    public string imagen { get; set; }
    public string tipoNodo { get; set; }
    public string tipoNodoFuncional { get; set; }
    public string colorFrente { get; set; }
    public string colorFondo { get; set; }
    public List<TipoNodoFullItem> tipos { get; set; }
  }
}
