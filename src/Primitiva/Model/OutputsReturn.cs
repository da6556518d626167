/*
 * Wraps a list of Output under value, null until assigned.
 */
using System;
using System.Collections.Generic;
namespace Primitiva.Model
{
  [Serializable]
  public class OutputsReturn
  {
    public List<Output> value { get; set; }
  }
}
