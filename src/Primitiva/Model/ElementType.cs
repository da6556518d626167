/*
 * Carries one string, type, as the only member of this class.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class ElementType
  {
    public string type { get; set; }
  }
}
