/*
 * Updates an existing general primitive parameter, found by the id in the JSON body, with the
 * body's container id, data type, name, description and value, always marking it as an OUTPUT
 * parameter, stamping its modification date and clearing its deletion date. Unlike the operation
 * primitives, it writes nothing to the cache. The saved entity is returned, or an ErrorResult with
 * code DO_UPDATE_SALIDAS.
 */
using System;
using System.Linq;
using Primitiva.Cache;
using Primitiva.ModelPrimitiva;
using Primitiva.Model;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace Primitiva.BusinessLogicPrimitiva
{
    public class DO_UPDATE_SALIDAS : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorMessage = "No se puede modificar el parámetro de salida", ErrorCode = "DO_UPDATE_SALIDAS" };
            object result = errorResult;
            try
            {
                var parametro = JsonSerializer.Deserialize<PrimitivaParametro>(body);
                if (parametro != null && parametro.id != 0)
                {
                    // The lookup does not test fechaEliminacion or tipoParametro, so a deleted row
                    // or a parameter of another type with that id is also updated and becomes an
                    // OUTPUT parameter.
                    var anterior = dbContext.general_primitivas_parametros.FirstOrDefault(r => r.id.Equals(parametro.id));
                    if (anterior != null)
                    {
                        anterior.idParametroContenedor = parametro.idParametroContenedor;
                        anterior.idTipoDato = parametro.idTipoDato;
                        anterior.nombre = parametro.nombre;
                        anterior.descripcion = parametro.descripcion;
                        // The body's tipoParametro is ignored.
                        anterior.tipoParametro = "OUTPUT";
                        anterior.valor = parametro.valor;
                        anterior.fechaModificacion = DateTime.Now;
                        // Clearing fechaEliminacion restores a soft-deleted row.
                        anterior.fechaEliminacion = null;
                        dbContext.Entry(anterior).State = EntityState.Modified;
                        dbContext.SaveChanges();
                        result = anterior;
                    }
                    else
                    {
                        errorResult.ErrorMessage = "el parametro a modificar no existe";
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
