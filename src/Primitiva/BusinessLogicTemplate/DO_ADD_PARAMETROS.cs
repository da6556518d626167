/*
 * Inserts a template parameter from the JSON body. It keeps whatever tipoParametro the caller
 * sent, because only the creation and deletion dates are overwritten before saving. The entity is
 * reloaded after SaveChanges and returned. A null deserialized object, a non-zero id or any
 * exception produces the ErrorResult instead.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Text.Json;

namespace Primitiva.BusinessLogicTemplate
{
    public class DO_ADD_PARAMETROS : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            ErrorResult errorResult = new ErrorResult
            {
                ErrorMessage = "No se puede agregar el parámetro",
                ErrorCode = "DO_ADD_PARAMETROS",
            };

            object result = errorResult;

            try
            {

                TemplateParametro parametro = JsonSerializer.Deserialize<TemplateParametro>(body);
                if(parametro != null && parametro.id == 0 )
                {
                    parametro.fechaCreacion = DateTime.Now;
                    // Clearing fechaEliminacion means a body cannot insert a row that is already
                    // marked as deleted.
                    parametro.fechaEliminacion = null;
                    dbContext.general_templates_parametros.Add(parametro);
                    dbContext.SaveChanges();
                    dbContext.Entry(parametro).Reload();
                    result = parametro;
                }else
                {
                    errorResult.ErrorMessage = "el objeto parametro es nulo o su id no es cero";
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
