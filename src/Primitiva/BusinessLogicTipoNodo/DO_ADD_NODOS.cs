/*
 * Inserts a TipoNodoItem taken from the JSON body into general_tiposnodos_items. Only an object
 * with id 0 is accepted. It gets a fresh creation date and a cleared deletion date, is saved, and
 * is reloaded so the returned entity mirrors the stored row. Invalid input or an exception returns
 * the ErrorResult.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Text.Json;

namespace Primitiva.BusinessLogicTipoNodo
{
    public class DO_ADD_NODOS : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            ErrorResult errorResult = new ErrorResult
            {
                ErrorMessage = "No se puede agregar el nodo",
                ErrorCode = "DO_ADD_NODOS",
            };

            object result = errorResult;

            try
            {

                TipoNodoItem item = JsonSerializer.Deserialize<TipoNodoItem>(body);
                // A body whose id is non-zero is rejected here rather than treated as an update.
                if(item != null && item.id == 0 )
                {
                    item.fechaCreacion = DateTime.Now;
                    item.fechaEliminacion = null;
                    dbContext.general_tiposnodos_items.Add(item);
                    dbContext.SaveChanges();
                    dbContext.Entry(item).Reload();
                    result = item;
                }else
                {
                    errorResult.ErrorMessage = "el objeto nodo es nulo o su id no es cero";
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
