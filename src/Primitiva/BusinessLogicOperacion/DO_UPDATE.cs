/*
 * Overwrites an existing operation, found by the id in the JSON body, with the body's fields, sets
 * its modification date and clears its deletion date. When the header sets an expiration, a clone
 * of the row as loaded is cached under primitive_transactionId before any field is changed. The
 * tracked, saved entity is returned, or an ErrorResult with code DO_UPDATE for a null object, a
 * zero id, an unknown id or an exception.
 */
using System;
using System.Linq;
using Primitiva.Cache;
using Primitiva.ModelPrimitiva;
using Primitiva.Model;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace Primitiva.BusinessLogicOperacion
{
    public class DO_UPDATE : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorCode = "DO_UPDATE", ErrorMessage = "No se encuentra la operacion a modificar" };
            object result = errorResult;
            try
            {
                var operacion = JsonSerializer.Deserialize<Operacion>(body);
                if (operacion != null && operacion.id != 0)
                {
                    var operacionAnterior = dbContext.operaciones.FirstOrDefault(r => r.id.Equals(operacion.id));
                    if (operacionAnterior != null)
                    {
                        if (header.expirationMilliseconds != 0)
                        {
                            cache.Set(
                                header.primitive + '_' + header.transactionId,
                                operacionAnterior.Clone(),
                                TimeSpan.FromMilliseconds(header.expirationMilliseconds));
                        }
                        // Every copied field is taken as sent, so a field left out of the body
                        // overwrites the stored value with whatever the deserializer left there;
                        // id and fechaCreacion are not copied.
                        operacionAnterior.tipoOperacion = operacion.tipoOperacion;
                        operacionAnterior.orden = operacion.orden;
                        operacionAnterior.nombre = operacion.nombre;
                        operacionAnterior.imagen = operacion.imagen;
                        operacionAnterior.idProducto = operacion.idProducto;
                        operacionAnterior.descripcion = operacion.descripcion;
                        operacionAnterior.activa = operacion.activa;
                        operacionAnterior.fechaModificacion = DateTime.Now;
                        // Clearing fechaEliminacion means updating a soft-deleted operation
                        // restores it.
                        operacionAnterior.fechaEliminacion = null;
                        // Unlike DO_CREATE, the guid is not regenerated here but taken from the
                        // body.
                        operacionAnterior.guid = operacion.guid;
                        dbContext.Entry(operacionAnterior).State = EntityState.Modified;
                        dbContext.SaveChanges();
                        result = operacionAnterior;

                    }
                    else
                    {
                        errorResult.ErrorMessage = "la operacion a modificar no existe";
                        result = errorResult;
                    }

                }
                else
                {
                    errorResult.ErrorMessage = "el objeto operacion es nulo o su id es cero";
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
