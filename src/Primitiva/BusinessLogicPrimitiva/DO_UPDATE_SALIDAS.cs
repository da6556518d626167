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
                var provisional = JsonSerializer.Deserialize<PrimitivaParametro>(body);
                if (provisional != null && provisional.id != 0)
                {
                    var primitivaAnterior = dbContext.general_primitivas_parametros.FirstOrDefault(r => r.id.Equals(provisional.id));
                    if (primitivaAnterior != null)
                    {
                        primitivaAnterior.idParametroContenedor = provisional.idParametroContenedor;
                        primitivaAnterior.idTipoDato = provisional.idTipoDato;
                        primitivaAnterior.nombre = provisional.nombre;
                        primitivaAnterior.descripcion = provisional.descripcion;
                        primitivaAnterior.tipoParametro = "OUTPUT";
                        primitivaAnterior.valor = provisional.valor;
                        primitivaAnterior.fechaModificacion = DateTime.Now;
                        primitivaAnterior.fechaEliminacion = null;
                        dbContext.Entry(primitivaAnterior).State = EntityState.Modified;
                        dbContext.SaveChanges();
                        result = primitivaAnterior;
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
