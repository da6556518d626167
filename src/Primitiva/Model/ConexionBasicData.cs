/*
 * Describes a connection by label and type, with its condition held as a TransformadorReturn.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class ConexionBasicData
  {
    public string etiqueta { get; set; }
    public string tipoConexion { get; set; }
    public TransformadorReturn condicion { get; set; }
  }
}
