/*
 * Inserts a new parameter row built from the JSON body, refusing a null object or a nonzero id,
 * and stamps the creation date while clearing the deletion date. The reloaded entity is returned,
 * and a clone is cached under primitive_transactionId when the header sets a nonzero expiration.
 * Unlike monitors, no value is clamped; any exception becomes an ErrorResult with its message.
 */
using System;
using Primitiva.Cache;
using Primitiva.ModelPrimitiva;
using Primitiva.Model;
using System.Text.Json;
using System.Text.Encodings.Web;

namespace Primitiva.BusinessLogicOperacion
{
    public class DO_ADD_PARAMETROS : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorMessage = "No se puede agregar el parámetro", ErrorCode = "DO_ADD_PARAMETROS" };
            object result = errorResult;
            try
            {
                var operacion_parametro = JsonSerializer.Deserialize<OperacionParametro>(body);
                if (operacion_parametro != null && operacion_parametro.id == 0)
                {
                    operacion_parametro.fechaCreacion = DateTime.Now;
                    operacion_parametro.fechaEliminacion = null;
                    dbContext.operaciones_parametros.Add(operacion_parametro);
                    dbContext.SaveChanges();
                    dbContext.Entry(operacion_parametro).Reload();

                    if (header.expirationMilliseconds != 0)
                    {
                        // The key puts primitive before transactionId, the reverse order of the
                        // 60-second claim key the dispatcher uses.
                        cache.Set(
                            header.primitive + '_' + header.transactionId,
                            operacion_parametro.Clone(),
                            TimeSpan.FromMilliseconds(header.expirationMilliseconds));
                    }

                    result = operacion_parametro;

                }
                else
                {
                    errorResult.ErrorMessage = "el objeto parametro es nulo o su id no es cero";
                    result = errorResult;
                }
            }
            catch (Exception e)
            {
                // Only the message changes; the error code stays DO_ADD_PARAMETROS.
                errorResult.ErrorMessage = e.Message;
                result = errorResult;
            }
            return result;
        }
    }
}
