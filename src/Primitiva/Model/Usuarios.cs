/*
 * Holds a user record with role, codes, document data, preferences, flags and timestamps, and can
 * copy itself through ICloneable.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace Primitiva.Model
{
  [Serializable]
  public class Usuarios : ICloneable
  {
    /// <summary>
    /// Marks id as the key property through DataAnnotations; idMedioPagoPreferido and three of the
    /// five timestamps are nullable.
    /// </summary>
    [Key]
    public int id { get; set; }
    public int idRol { get; set; }
    public string codigoInterno { get; set; }
    public string codigoPlataforma { get; set; }
    public string nombre { get; set; }
    public string imagen { get; set; }
    public int idTipoDocumento { get; set; }
    public string numeroDocumento { get; set; }
    public string identificacionFiscal { get; set; }
    public int? idMedioPagoPreferido { get; set; }
    public ulong loginBiometrico { get; set; }
    public string pushNotificationID { get; set; }
    public ulong activo { get; set; }
    public DateTime fechaCreacion { get; set; }
    public DateTime fechaModificacion { get; set; }
    public DateTime? fechaEliminacion { get; set; }
    public DateTime? fechaUltimoLogin { get; set; }
    public DateTime? fechaTerminos { get; set; }
    /// <summary>
    /// MemberwiseClone makes a shallow copy, and since every member is a value type or an immutable
    /// string, the copy shares nothing that can change; callers must cast the returned object to
    /// Usuarios.
    /// </summary>
    public object Clone()
    {
      return MemberwiseClone();
    }
  }
}
