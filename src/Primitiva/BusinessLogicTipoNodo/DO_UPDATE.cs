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

                TipoNodo parametro = JsonSerializer.Deserialize<TipoNodo>(body);
                if (parametro != null && parametro.id != 0)
                {
                    TipoNodo anterior = dbContext.general_tiposnodos.FirstOrDefault(r => r.id.Equals(parametro.id));
                    if (anterior != null)
                    {
                        anterior.colorFondo = parametro.colorFondo;
                        anterior.colorFrente = parametro.colorFrente;
                        anterior.imagen = parametro.imagen;
                        anterior.nombre = parametro.nombre;
                        anterior.tipoNodo = parametro.tipoNodo;
                        anterior.tipoNodoFuncional = parametro.tipoNodoFuncional;
                        anterior.titulo = parametro.titulo;
                        anterior.fechaModificacion = DateTime.Now;
                        anterior.fechaEliminacion = null;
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
