/*
 * Updates one stored operation parameter from a JSON body. Before changing it, the method can
 * cache a copy so an undo can write it back. The body is deserialized to OperacionParametro and
 * the row is looked up by id. When header.expirationMilliseconds is nonzero,
 * current_parametro.Clone() is cached under header.primitive plus "_" plus transactionId, the same
 * key UNDO_UPDATE_PARAMETROS reads when header.primitive is "DO_UPDATE_PARAMETROS". The fields are
 * then overwritten and saved. Each failure, thrown or detected, returns one shared ErrorResult
 * with its message replaced.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Linq;
using System.Text.Json;

namespace Primitiva.BusinessLogicOperacion
{
    public class DO_UPDATE_PARAMETROS : IPrimitiva
    {
        public Object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            // This single error object serves every failure branch; only ErrorMessage is changed
            // later, and ErrorCode stays "DO_UPDATE_PARAMETROS".
            var error = new ErrorResult() { ErrorMessage = "No se puede modificar el parámetro", ErrorCode = "DO_UPDATE_PARAMETROS" };
            Object result = error;

            try
            {
                var operacion_parametro = JsonSerializer.Deserialize<OperacionParametro>(body);

                // An id of zero counts as no id, so the request is rejected before any query runs.
                if (operacion_parametro != null && operacion_parametro.id != 0)
                {
                    // FirstOrDefault yields null when no row has this id, which the else branch
                    // reports as a missing parameter.
                    var current_parametro = dbContext.operaciones_parametros.Where(x => x.id.Equals(operacion_parametro.id)).FirstOrDefault();

                    if (current_parametro != null)
                    {
                        /* ------------------------- */
                        /* Guardo Undo para modificar */
                        /* ------------------------- */
                        if (header.expirationMilliseconds != 0)
                            cache.Set(header.primitive + "_" + header.transactionId, current_parametro.Clone(), TimeSpan.FromMilliseconds(header.expirationMilliseconds));
                      
                        // Every field is taken from the body, so a field absent from the JSON
                        // overwrites the stored value with its type's default.
                        current_parametro.idTipoDato = operacion_parametro.idTipoDato;
                        current_parametro.nombre = operacion_parametro.nombre;
                        current_parametro.valor = operacion_parametro.valor;
                        current_parametro.idOperacion = operacion_parametro.idOperacion;
                        // The timestamp is local time, and clearing fechaEliminacion means an
                        // update also wipes any deletion date the row had.
                        current_parametro.fechaModificacion = DateTime.Now;
                        current_parametro.fechaEliminacion = null;

                        // Marking the entry Modified makes SaveChanges write all of its columns,
                        // not only those that changed.
                        dbContext.Entry(current_parametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dbContext.SaveChanges();
                        result = current_parametro;
                    }
                    else
                    {
                        error.ErrorMessage = "el parametro a modificar no existe";
                        result = error;
                    }
                }
                else
                {
                    error.ErrorMessage = "el objeto parametro es nulo o su id es cero";
                    result = error;
                }
            }
            catch (Exception e)
            {
                // Deserialization and database exceptions are reported through the error object
                // instead of propagating to the caller.
                error.ErrorMessage = e.Message;
                result = error;
            }

            return result;
        }

    }
}
