/*
 * Entry point shared by the DO_ and UNDO_ classes, taking a context, cache, request header and raw
 * body.
 */
using Primitiva.Cache;
using Primitiva.Model;
using System;

namespace Primitiva.ModelPrimitiva
{
    public interface IPrimitiva
    {
        public Object Execute(DBContext dbContext, ICache cache, Header header, String body);
    }
}
