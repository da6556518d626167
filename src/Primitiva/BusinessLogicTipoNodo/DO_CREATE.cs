/*
 * Creates a TipoNodo row from the JSON body. It requires id 0, sets the creation date, clears the
 * deletion date, saves, and reloads before returning the entity. Deserialization errors and
 * database failures are caught, and their exception message is returned inside the ErrorResult.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Text.Json;

namespace Primitiva.BusinessLogicTipoNodo
{
    public class DO_CREATE : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            ErrorResult errorResult = new ErrorResult
            {
                ErrorMessage = "No se puede crear el tipo de nodo",
                ErrorCode = "DO_CREATE",
            };

            object result = errorResult;

            try
            {

                TipoNodo tipoNodo = JsonSerializer.Deserialize<TipoNodo>(body);
                // The id check is the inverse of the update and delete calls, which require a
                // non-zero id.
                if(tipoNodo != null && tipoNodo.id == 0 )
                {
                    tipoNodo.fechaCreacion = DateTime.Now;
                    tipoNodo.fechaEliminacion = null;
                    dbContext.general_tiposnodos.Add(tipoNodo);
                    dbContext.SaveChanges();
                    dbContext.Entry(tipoNodo).Reload();
                    result = tipoNodo;
                }else
                {
                    errorResult.ErrorMessage = "el objeto tipoNodo es nulo o su id no es cero";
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
