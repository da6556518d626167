/*
 * Soft-deletes an operation parameter named by the id in the JSON body, setting fechaModificacion
 * and fechaEliminacion to the current time and saving. A clone of the row is cached under
 * primitive_transactionId before the change when the header's expirationMilliseconds is nonzero.
 * The tracked entity is returned; otherwise an ErrorResult with code DO_DELETE_PARAMETROS says
 * whether the input was invalid or the row missing, or carries an exception's message.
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
    public class DO_DELETE_PARAMETROS : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorMessage = "No se puede borrar el parámetro", ErrorCode = "DO_DELETE_PARAMETROS" };
            object result = errorResult;
            try
            {
                var operacion_parametro = JsonSerializer.Deserialize<OperacionParametro>(body);
                // A body that deserializes to null or has id 0 is refused before any database
                // access.
                if (operacion_parametro != null && operacion_parametro.id != 0)
                {
                    // The query does not test fechaEliminacion, so a parameter already deleted is
                    // found and stamped again.
                    var operacion_parametroAnterior = dbContext.operaciones_parametros.FirstOrDefault(r => r.id.Equals(operacion_parametro.id));
                    if (operacion_parametroAnterior != null)
                    {
                        if (header.expirationMilliseconds != 0)
                        {
                            cache.Set(
                                header.primitive + '_' + header.transactionId,
                                operacion_parametroAnterior.Clone(),
                                TimeSpan.FromMilliseconds(header.expirationMilliseconds));
                        }

                        operacion_parametroAnterior.fechaModificacion = DateTime.Now;
                        operacion_parametroAnterior.fechaEliminacion = DateTime.Now;
                        // Modified state makes SaveChanges write every column of the row.
                        dbContext.Entry(operacion_parametroAnterior).State = EntityState.Modified;
                        dbContext.SaveChanges();
                        result = operacion_parametroAnterior;

                    }
                    else
                    {
                        errorResult.ErrorMessage = "el parametro a eliminar no existe";
                        result = errorResult;
                    }

                }
                else
                {
                    errorResult.ErrorMessage = "el objeto parametro es nulo o su id es cero";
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
