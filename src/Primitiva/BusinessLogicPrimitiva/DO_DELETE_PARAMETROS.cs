/*
 * Soft-deletes one parameter of any type by the id in a JSON body and returns the stamped row, or
 * an ErrorResult coded DO_DELETE_PARAMETROS. The row is kept and only gains fechaModificacion and
 * fechaEliminacion set to local time, so an update on the same id can bring it back.
 */
using Primitiva.Model;
using Primitiva.Cache;
using Primitiva.ModelPrimitiva;
using System;
using System.Linq;
using System.Text.Json;

namespace Primitiva.BusinessLogicPrimitiva
{
    public class DO_DELETE_PARAMETROS : IPrimitiva
    {
        public object Execute(Primitiva.Model.DBContext dbContext, ICache cache, Primitiva.ModelPrimitiva.Header header, string body)
        {
            var result = new ErrorResult { ErrorMessage = "No se puede borrar el parámetro", ErrorCode = "DO_DELETE_PARAMETROS" };
            object o = result;
            try
            {
                var parametro = JsonSerializer.Deserialize<PrimitivaParametro>(body);
                // A body that is JSON null, or one with id 0, is refused. Malformed JSON throws,
                // and the catch returns the exception message.
                if (parametro != null && parametro.id != 0)
                {
                    var anterior = dbContext.general_primitivas_parametros.FirstOrDefault(r => r.id.Equals(parametro.id));
                    if (anterior != null)
                    {
                        anterior.fechaModificacion = DateTime.Now;
                        anterior.fechaEliminacion = DateTime.Now;
                        dbContext.Entry(anterior).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        // A parameter that is already deleted is matched too, and saving here just
                        // moves its deletion time forward.
                        dbContext.SaveChanges();
                        o = anterior;
                    }
                    else
                    {
                        result.ErrorMessage = "el parametro a eliminar no existe";
                        return result;
                    }
                }
                else
                {
                    result.ErrorMessage = "el objeto parametro es nulo o su id es cero";
                    return result;
                }
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                return result;
            }
            return o;
        }
    }
}
