/*
 * Soft-deletes one template parameter chosen by the id in the JSON body. It sets fechaModificacion
 * and fechaEliminacion to the local time, saves, and returns the stored row. A missing row or an
 * unusable body returns the ErrorResult with a message naming the case.
 */
using Microsoft.AspNetCore.Mvc;
using Primitiva.ModelPrimitiva;
using System;
using System.Linq;
using Primitiva.Model;
using Primitiva.Cache;
using System.Text.Json;

namespace Primitiva.BusinessLogicTemplate
{
    public class DO_DELETE_PARAMETROS : IPrimitiva
    {
        public object Execute(Model.DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorMessage = "No se puede borrar el parámetro", ErrorCode = "DO_DELETE_PARAMETROS" };
            object result = errorResult;

            try
            {
                Primitiva.Model.TemplateParametro parametro = JsonSerializer.Deserialize<Primitiva.Model.TemplateParametro>(body);

                // A null body object or an id of 0 is refused before the database is queried.
                if (parametro != null && parametro.id != 0)
                {

                    // The lookup uses the id alone and ignores fechaEliminacion, so a row deleted
                    // earlier is stamped again.
                    var anterior = dbContext.general_templates_parametros.FirstOrDefault(r => r.id.Equals(parametro.id));

                    if (anterior != null)
                    {
                        anterior.fechaModificacion = DateTime.Now;
                        anterior.fechaEliminacion = DateTime.Now;
                        dbContext.Entry(anterior).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dbContext.SaveChanges();
                        result = anterior;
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
            catch (Exception ex)
            {
                // Deserialization errors and database errors both land here, and the exception
                // message is returned in place of the default one.
                errorResult.ErrorMessage = ex.Message;
                result = errorResult;
            }

            return result;

        }
    }
}
