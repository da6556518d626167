/*
 * Soft-deletes a node type together with its items. The body only needs an id, which is used to
 * look up the stored TipoNodo. Instead of removing the row, the method stamps the modification and
 * deletion dates and saves. It then stamps the same dates on every TipoNodoItem whose idTipoNodo
 * matches, saving each one. The updated node type is returned; a missing row, a zero id or an
 * exception returns the ErrorResult.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Primitiva.BusinessLogicTipoNodo
{
    public class DO_DELETE : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            ErrorResult errorResult = new ErrorResult
            {
                ErrorCode = "DO_DELETE",
                ErrorMessage = "No se encuentra el tipo de nodo a borrar"
            };

            object result = errorResult;

            try
            {

                TipoNodo tipoNodo = JsonSerializer.Deserialize<TipoNodo>(body);
                // All other fields in the body are ignored; only id is read to locate the stored
                // row.
                if (tipoNodo != null && tipoNodo.id != 0)
                {
                    TipoNodo anterior = dbContext.general_tiposnodos.FirstOrDefault(r => r.id.Equals(tipoNodo.id));
                    if (anterior != null)
                    {
                        anterior.fechaModificacion = DateTime.Now;
                        anterior.fechaEliminacion = DateTime.Now;
                        dbContext.Entry(anterior).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dbContext.SaveChanges();
                        // No filter on fechaEliminacion is applied, so items already deleted are
                        // stamped again with the current time.
                        List<TipoNodoItem> items = dbContext.general_tiposnodos_items.Where(pp => pp.idTipoNodo.Equals(anterior.id)).ToList();
                        foreach (TipoNodoItem item in items)
                        {

                            item.fechaModificacion = DateTime.Now;
                            item.fechaEliminacion = DateTime.Now;
                            dbContext.Entry(item).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            // SaveChanges runs once per item. With no matching items the loop does
                            // nothing and the node type is still returned.
                            dbContext.SaveChanges();


                        }
                        result = anterior;
                    }
                    else
                    {
                        errorResult.ErrorMessage = "el tipo de nodo a eliminar no existe";
                        result = errorResult;
                    }
                }
                else
                {
                    errorResult.ErrorMessage = "el objeto tipoNodo es nulo o su id es cero";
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
