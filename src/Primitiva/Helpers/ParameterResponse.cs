/*
 * Wraps a Parameter under a value property, the shape ReplaceParametros deserializes HTTP
 * responses into.
 */
using System;
namespace Primitiva.Helpers
{
    [Serializable]
    public class ParameterResponse
    {
        public Parameter value { get; set; }
    }
}
