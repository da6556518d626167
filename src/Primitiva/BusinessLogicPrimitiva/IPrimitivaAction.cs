/*
 * Contract for an action run with a DBContext, cache, configuration and message string, returning
 * an untyped result.
 */
using Microsoft.Extensions.Configuration;
using Primitiva.Cache;
using Primitiva.Model;
using System;

namespace Primitiva.BusinessLogicPrimitiva
{
    public interface IPrimitivaAction
    {
        Object EjecutarPrimitiva(DBContext dbContext, ICache cache, IConfiguration configuration, String message);
    }
}
