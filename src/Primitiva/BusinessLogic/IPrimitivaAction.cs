/*
 * Contract for an action that runs on a DBContext and cache from a message string, returning an
 * untyped result.
 */
using Primitiva.Model;
using System;

namespace Primitiva.BusinessLogic
{
    public interface IPrimitivaAction
    {
        Object EjecutarPrimitiva(DBContext dbContext, Primitiva.Cache.ICache cache, String message);
    }
}
