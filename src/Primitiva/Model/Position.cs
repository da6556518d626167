/*
 * Holds the x and y coordinates of a NodeBasic as floats.
 */
using System;
namespace Primitiva.Model
{
  [Serializable]
  public class Position
  {
    public float x { get; set; }
    public float y { get; set; }
  }
}
