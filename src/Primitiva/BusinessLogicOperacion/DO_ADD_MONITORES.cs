/*
 * Inserts a new monitor row built from the JSON body, refusing a null object or a nonzero id,
 * setting the creation date, clearing the deletion date and raising the frequency to at least 1000
 * ms. The saved entity is returned and, when the header gives an expiration, a clone is cached
 * under primitive_transactionId. An exception from parsing, saving or caching becomes an
 * ErrorResult carrying the exception's message.
 */
using System;
using Primitiva.Cache;
using Primitiva.ModelPrimitiva;
using Primitiva.Model;
using System.Text.Json;
using System.Text.Encodings.Web;

namespace Primitiva.BusinessLogicOperacion
{
    public class DO_ADD_MONITORES : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorMessage = "No se puede agregar el monitor", ErrorCode = "DO_ADD_MONITORES" };
            object result = errorResult;
            try
            {
                var operacion_monitor = JsonSerializer.Deserialize<OperacionMonitor>(body);
                if (operacion_monitor != null && operacion_monitor.id == 0)
                {
                    operacion_monitor.fechaCreacion = DateTime.Now;
                    operacion_monitor.fechaEliminacion = null;
                    //Se asegura que la frecuencia de los monitoreos sea de mínimo de 1 segundo
                    operacion_monitor.frecuenciaMilisegundos = operacion_monitor.frecuenciaMilisegundos < 1000 ? 1000 : operacion_monitor.frecuenciaMilisegundos;
                    dbContext.operaciones_monitores.Add(operacion_monitor);
                    dbContext.SaveChanges();
                    // Reload reads the row back after SaveChanges so the returned object holds the
                    // values as stored.
                    dbContext.Entry(operacion_monitor).Reload();

                    // Zero means no cache entry; for example 5000 keeps the clone for five
                    // seconds.
                    if (header.expirationMilliseconds != 0)
                    {
                        cache.Set(
                            header.primitive + '_' + header.transactionId,
                            operacion_monitor.Clone(),
                            TimeSpan.FromMilliseconds(header.expirationMilliseconds));
                    }

                    result = operacion_monitor;

                }
                else
                {
                    errorResult.ErrorMessage = "el objeto monitor es nulo o su id no es cero";
                    result = errorResult;
                }

            }
            catch (Exception e)
            {
                errorResult.ErrorMessage = e.Message;
                result = errorResult;
            }
            return result;
        }
    }
}
