/*
 * Updates an existing TipoNodo. The stored row is found by the body's id, and a fixed set of
 * display and type fields is copied from the body onto it. The dates are refreshed and the row is
 * saved. The tracked entity is returned rather than the body object, so any field not copied keeps
 * its stored value. A zero id, an unknown id or an exception yields the ErrorResult.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Linq;
using System.Text.Json;

namespace Primitiva.BusinessLogicTipoNodo
{
    public class DO_UPDATE : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            ErrorResult errorResult = new ErrorResult
            {
                ErrorCode = "DO_UPDATE",
                ErrorMessage = "No se encuentra el tipo de nodo a modificar"
            };

            object result = errorResult;

            try
            {

                TipoNodo tipoNodo = JsonSerializer.Deserialize<TipoNodo>(body);
                // A body with id 0 is rejected here, because creation goes through the separate
                // create call.
                if (tipoNodo != null && tipoNodo.id != 0)
                {
                    TipoNodo anterior = dbContext.general_tiposnodos.FirstOrDefault(r => r.id.Equals(tipoNodo.id));
                    if (anterior != null)
                    {
                        // Only these seven fields are copied. Values such as fechaCreacion sent in
                        // the body are ignored.
                        anterior.colorFondo = tipoNodo.colorFondo;
                        anterior.colorFrente = tipoNodo.colorFrente;
                        anterior.imagen = tipoNodo.imagen;
                        anterior.nombre = tipoNodo.nombre;
                        anterior.tipoNodo = tipoNodo.tipoNodo;
                        anterior.tipoNodoFuncional = tipoNodo.tipoNodoFuncional;
                        anterior.titulo = tipoNodo.titulo;
                        anterior.fechaModificacion = DateTime.Now;
                        // Clearing fechaEliminacion means that updating a soft-deleted node type
                        // also restores it.
                        anterior.fechaEliminacion = null;
                        // Setting the state to Modified makes SaveChanges write all columns of the
                        // row.
                        dbContext.Entry(anterior).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dbContext.SaveChanges();
                        result = anterior;
                    }
                    else
                    {
                        errorResult.ErrorMessage = "el tipo de nodo a modificar no existe";
                        result = errorResult;
                    }
                }
                else
                {
                    errorResult.ErrorMessage = "el objeto TipoNodo es nulo o su id es cero";
                    result = errorResult;
                }
            }
            catch (Exception ex)
            {

                errorResult.ErrorMessage = ex.Message;
                result = errorResult;
            }


            return result;
        }
    }
}
