/*
 * Reverses an earlier DO_CREATE by deleting the Operacion cached under "DO_CREATE_" plus
 * transactionId and saving. It then clears the cache key and returns the deleted entity. A missing
 * entry yields the default ErrorResult, and exceptions overwrite its message.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Collections.Generic;

namespace Primitiva.BusinessLogicOperacion
{
    public class UNDO_CREATE : IPrimitiva
    {
        public Object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var error = new ErrorResult() { ErrorMessage = "No existe un DO_CREATE previo en el marco de tiempo especificado", ErrorCode = "UNDO_CREATE" };
            Object result = error;

            try
            {
                var operacion = (Operacion)cache.Get("DO_CREATE_" + header.transactionId);

                if (operacion != null)
                {
                    dbContext.operaciones.Remove(operacion);
                    dbContext.SaveChanges();
                    result = operacion;
                    // Runs only after SaveChanges succeeds, so a failed delete keeps the cached
                    // entity available for another undo.
                    cache.Remove("DO_CREATE_" + header.transactionId);
                }
            }
            catch (Exception e)
            {
                error.ErrorMessage = e.Message;
                result = error;
            }

            return result;
        }

    }
}
