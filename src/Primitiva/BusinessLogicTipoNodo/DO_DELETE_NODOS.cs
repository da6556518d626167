/*
 * Soft-deletes a single TipoNodoItem. The item is found by the id in the JSON body, its
 * modification and deletion dates are set to now, and it is saved without removing the row. The
 * stored entity is returned. A zero id, an unknown id or an exception yields the ErrorResult with
 * a specific message.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Text.Json;
using System.Linq;

namespace Primitiva.BusinessLogicTipoNodo
{
    public class DO_DELETE_NODOS : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            ErrorResult errorResult = new ErrorResult
            {
                ErrorMessage = "No se puede borrar el nodo",
                ErrorCode = "DO_DELETE_NODOS",
            };

            object result = errorResult;

            try
            {

                TipoNodoItem item = JsonSerializer.Deserialize<TipoNodoItem>(body);
                // Only the id of the deserialized body is used; its other fields have no effect.
                if(item != null && item.id != 0 )
                {
                    TipoNodoItem anterior = dbContext.general_tiposnodos_items.FirstOrDefault(r => r.id.Equals(item.id));
                    if (anterior != null)
                    {
                        anterior.fechaModificacion = DateTime.Now;
                        anterior.fechaEliminacion = DateTime.Now;
                        // Marking the whole entry Modified makes SaveChanges write every column of
                        // the row, not only the two dates.
                        dbContext.Entry(anterior).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dbContext.SaveChanges();
                        // The returned entity now carries a non-null fechaEliminacion, which marks
                        // it as deleted.
                        result = anterior;
                    }
                    else
                    {
                        errorResult.ErrorMessage = "el nodo a eliminar no existe";
                        result = errorResult;
                    }
                }else
                {
                    errorResult.ErrorMessage = "el objeto TipoNodoItem es nulo o su id es cero";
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
