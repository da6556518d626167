/*
 * Creates an operation from the JSON body when it is non-null with id 0, giving it a fresh GUID,
 * the current creation date and no deletion date, then saves, reloads and returns it, caching a
 * clone when the header sets an expiration. Failures become an ErrorResult with code DO_CREATE.
 */
using System;
using Primitiva.Cache;
using Primitiva.ModelPrimitiva;
using Primitiva.Model;
using System.Text.Json;

namespace Primitiva.BusinessLogicOperacion
{
    public class DO_CREATE : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorMessage = "No se puede crear la operacion", ErrorCode = "DO_CREATE" };
            object result = errorResult;
            try
            {
                var operacion = JsonSerializer.Deserialize<Operacion>(body);
                if (operacion != null && operacion.id == 0)
                {
                    // Any guid sent in the body is replaced.
                    operacion.guid = Guid.NewGuid().ToString();
                    operacion.fechaCreacion = DateTime.Now;
                    operacion.fechaEliminacion = null;
                    dbContext.operaciones.Add(operacion);
                    dbContext.SaveChanges();
                    dbContext.Entry(operacion).Reload();
                    // The result is set before caching, but a throw from cache.Set still reaches
                    // the catch, which returns an error although the row is already saved.
                    result = operacion;

                    if (header.expirationMilliseconds != 0)
                    {
                        cache.Set(
                            header.primitive + '_' + header.transactionId,
                            operacion.Clone(),
                            TimeSpan.FromMilliseconds(header.expirationMilliseconds));
                    }

                }
                else
                {
                    errorResult.ErrorMessage = "el objeto operacion es nulo o su id no es cero";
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
