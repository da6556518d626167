/*
 * Reverses DO_UPDATE_PARAMETROS by saving the OperacionParametro cached under
 * "DO_UPDATE_PARAMETROS_" plus transactionId back over its row. It then clears the key.
 * DO_UPDATE_PARAMETROS stores the copy under header.primitive plus "_" plus transactionId, so the
 * two meet only when that primitive was "DO_UPDATE_PARAMETROS".
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Collections.Generic;

namespace Primitiva.BusinessLogicOperacion
{
    public class UNDO_UPDATE_PARAMETROS : IPrimitiva
    {
        public Object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var error = new ErrorResult() { ErrorMessage = "No existe un DO_UPDATE_PARAMETROS previo en el marco de tiempo especificado", ErrorCode = "UNDO_UPDATE_PARAMETROS" };
            Object result = error;

            try
            {
                var parametro = (OperacionParametro)cache.Get("DO_UPDATE_PARAMETROS_" + header.transactionId);

                if (parametro != null)
                {
                    // Marking the copy Modified makes SaveChanges rewrite all of the row's columns
                    // with the values cached before the update.
                    dbContext.Entry(parametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    dbContext.SaveChanges();
                    result = parametro;
                    cache.Remove("DO_UPDATE_PARAMETROS_" + header.transactionId);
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
