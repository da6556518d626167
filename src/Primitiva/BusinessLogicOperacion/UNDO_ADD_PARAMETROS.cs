/*
 * Reverses an earlier DO_ADD_PARAMETROS by removing the OperacionParametro cached under
 * "DO_ADD_PARAMETROS_" plus transactionId from the database. After saving, it clears that cache
 * key and returns the removed object. A missing entry returns the default error.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Collections.Generic;

namespace Primitiva.BusinessLogicOperacion
{
    public class UNDO_ADD_PARAMETROS : IPrimitiva
    {
        public Object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var error = new ErrorResult() { ErrorMessage = "No existe un DO_ADD_PARAMETROS previo en el marco de tiempo especificado", ErrorCode = "UNDO_ADD_PARAMETROS" };
            Object result = error;

            try
            {
                // If the cached value is not an OperacionParametro, this cast throws and the catch
                // reports the exception message.
                var parametro = (OperacionParametro)cache.Get("DO_ADD_PARAMETROS_" + header.transactionId);

                if (parametro != null)
                {
                    dbContext.operaciones_parametros.Remove(parametro);
                    dbContext.SaveChanges();
                    result = parametro;
                    // Clearing the key only after a successful save means a second undo with the
                    // same transactionId finds nothing and returns the error.
                    cache.Remove("DO_ADD_PARAMETROS_" + header.transactionId);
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
