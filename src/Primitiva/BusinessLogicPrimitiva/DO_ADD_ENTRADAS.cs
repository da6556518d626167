/*
 * Adds one input parameter to general_primitivas_parametros from a JSON body and returns the
 * stored row, or an ErrorResult coded DO_ADD_ENTRADAS. The body must describe a new row, with id
 * 0. The owner, name and data type of the parameter come from the body unchanged.
 */
using Primitiva.Model;
using Primitiva.Cache;
using Primitiva.ModelPrimitiva;
using System;
using System.Text.Json;

namespace Primitiva.BusinessLogicPrimitiva
{
    public class DO_ADD_ENTRADAS : IPrimitiva
    {
        public object Execute(Primitiva.Model.DBContext dbContext, ICache cache, Primitiva.ModelPrimitiva.Header header, string body)
        {
            // Every failing path returns this object with its message replaced. o only becomes the
            // saved parameter once SaveChanges succeeds.
            var result = new ErrorResult { ErrorMessage = "No se puede agregar el parámetro de entrada", ErrorCode = "DO_ADD_ENTRADAS" };
            object o = result;
            try
            {
                var parametro = JsonSerializer.Deserialize<PrimitivaParametro>(body);
                if (parametro != null && parametro.id == 0)
                {
                    // Overwrites any tipoParametro the body carried, so this path can only create
                    // INPUT rows.
                    parametro.tipoParametro = "INPUT";
                    parametro.fechaCreacion = DateTime.Now;
                    parametro.fechaEliminacion = null;
                    dbContext.general_primitivas_parametros.Add(parametro);
                    dbContext.SaveChanges();
                    dbContext.Entry(parametro).Reload();
                    o = parametro;
                }
                else
                {
                    result.ErrorMessage = "el objeto parametro es nulo o su id no es cero";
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
