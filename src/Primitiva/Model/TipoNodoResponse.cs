/*
 * Wraps the TipoNodoFull list carried under value.
 */
using System;
using System.Collections.Generic;
namespace Primitiva.Model
{
  [Serializable]
  public class TipoNodoResponse
  {
    public List<TipoNodoFull> value { get; set; }

  }
}
