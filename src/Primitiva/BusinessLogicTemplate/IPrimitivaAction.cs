/*
 * Contract for an action that takes a DBContext, cache, IConfiguration and message string and
 * returns an untyped object.
 */
using Microsoft.Extensions.Configuration;
using Primitiva.Cache;
using Primitiva.Model;
using System;

namespace Primitiva.BusinessLogicTemplate
{
    public interface IPrimitivaAction
    {
        Object EjecutarPrimitiva(DBContext dbContext, ICache cache, IConfiguration configuration, String message);
    }
}
