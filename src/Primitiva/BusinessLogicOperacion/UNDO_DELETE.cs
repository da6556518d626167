/*
 * Reverses an earlier DO_DELETE by writing the Operacion cached under "DO_DELETE_" plus
 * transactionId back to its row. It then clears the cache key. A missing entry returns the default
 * ErrorResult, and exceptions replace its message.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Collections.Generic;

namespace Primitiva.BusinessLogicOperacion
{
    public class UNDO_DELETE : IPrimitiva
    {
        public Object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var error = new ErrorResult() { ErrorMessage = "No existe un DO_DELETE previo en el marco de tiempo especificado", ErrorCode = "UNDO_DELETE" };
            Object result = error;

            try
            {
                var operacion = (Operacion)cache.Get("DO_DELETE_" + header.transactionId);

                if (operacion != null)
                {
                    // Setting the state to Modified attaches the cached object and makes
                    // SaveChanges update every column of the row with the row's key to the cached
                    // values.
                    dbContext.Entry(operacion).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    dbContext.SaveChanges();
                    result = operacion;
                    cache.Remove("DO_DELETE_" + header.transactionId);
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
