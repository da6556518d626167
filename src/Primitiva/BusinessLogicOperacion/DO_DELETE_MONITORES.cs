/*
 * Soft-deletes a monitor named by the id in the JSON body by stamping its modification and
 * deletion dates and saving. When the header sets a nonzero expiration, a clone of the monitor is
 * cached under primitive_transactionId before the dates change. The updated entity is returned; a
 * null body object, a zero id, an unknown id or any exception gives an ErrorResult with code
 * DO_DELETE_MONITORES.
 */
using System;
using System.Linq;
using Primitiva.Cache;
using Primitiva.ModelPrimitiva;
using Primitiva.Model;
using System.Text.Json;
using System.Text.Encodings.Web;
using Microsoft.EntityFrameworkCore;

namespace Primitiva.BusinessLogicOperacion
{
    public class DO_DELETE_MONITORES : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorMessage = "No se puede borrar el monitor", ErrorCode = "DO_DELETE_MONITORES" };
            object result = errorResult;
            try
            {
                var operacion_monitor = JsonSerializer.Deserialize<OperacionMonitor>(body);
                if (operacion_monitor != null && operacion_monitor.id != 0)
                {
                    // Only the id from the body is used, and the lookup does not test
                    // fechaEliminacion, so deleting an already deleted monitor succeeds again.
                    var operacion_monitorAnterior = dbContext.operaciones_monitores.FirstOrDefault(r => r.id.Equals(operacion_monitor.id));
                    if (operacion_monitorAnterior != null)
                    {
                        if (header.expirationMilliseconds != 0)
                        {
                            cache.Set(
                                header.primitive + '_' + header.transactionId,
                                operacion_monitorAnterior.Clone(),
                                TimeSpan.FromMilliseconds(header.expirationMilliseconds));
                        }

                        operacion_monitorAnterior.fechaModificacion = DateTime.Now;
                        operacion_monitorAnterior.fechaEliminacion = DateTime.Now;
                        dbContext.Entry(operacion_monitorAnterior).State = EntityState.Modified;
                        // The row stays in the table; only its dates show it as deleted.
                        dbContext.SaveChanges();
                        result = operacion_monitorAnterior;

                    }
                    else
                    {
                        errorResult.ErrorMessage = "el monitor a eliminar no existe";
                        result = errorResult;
                    }

                }
                else
                {
                    errorResult.ErrorMessage = "el objeto monitor es nulo o su id es cero";
                    result = errorResult;
                }
            }
            catch (Exception e)
            {
                // Parse or database errors replace the default message with the exception text.
                errorResult.ErrorMessage = e.Message;
                result = errorResult;
            }
            return result;
        }
    }
}
