/*
 * Links an operation to a role by idOperacion and idRol, with a name and timestamps.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class OperacionRolReturn
  {
    public int id { get; set; }
    public int idOperacion { get; set; }
    public int idRol { get; set; }
    public string nombre { get; set; }
    public DateTime fechaCreacion { get; set; }
    public DateTime fechaModificacion { get; set; }
    /// <summary>
    /// Only the deletion timestamp is nullable; creation and modification always hold a DateTime.
    /// </summary>
    public DateTime? fechaEliminacion { get; set; }
  }
}
