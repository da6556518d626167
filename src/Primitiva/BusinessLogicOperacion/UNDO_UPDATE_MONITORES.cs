/*
 * Reverses an earlier DO_UPDATE_MONITORES by saving the OperacionMonitor cached under
 * "DO_UPDATE_MONITORES_" plus transactionId over its row. It then clears that key. Nothing cached
 * returns the default ErrorResult, and exceptions replace its message.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Collections.Generic;

namespace Primitiva.BusinessLogicOperacion
{
    public class UNDO_UPDATE_MONITORES : IPrimitiva
    {
        public Object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var error = new ErrorResult() { ErrorMessage = "No existe un DO_UPDATE_MONITORES previo en el marco de tiempo especificado", ErrorCode = "UNDO_UPDATE_MONITORES" };
            Object result = error;

            try
            {
                var monitor = (OperacionMonitor)cache.Get("DO_UPDATE_MONITORES_" + header.transactionId);

                if (monitor != null)
                {
                    // Attaching as Modified writes every cached column back by key; the key is
                    // removed only after this save succeeds.
                    dbContext.Entry(monitor).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                    dbContext.SaveChanges();
                    result = monitor;
                    cache.Remove("DO_UPDATE_MONITORES_" + header.transactionId);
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
