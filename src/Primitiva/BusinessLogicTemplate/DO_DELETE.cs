/*
 * Soft-deletes a template by the id in the JSON body. It stamps fechaEliminacion on the stored
 * row, on the first general_tiposnodos_items row linked to it, and on every parameter row of that
 * template, then returns the stored template. Each step calls SaveChanges on its own, in this
 * order, with no enclosing transaction. A failure midway therefore leaves the earlier stamps saved
 * while the ErrorResult is returned.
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
    public class DO_DELETE : IPrimitiva
    {
        public object Execute(Model.DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorCode = "DO_DELETE", ErrorMessage = "No se encuentra el template a borrar" };
            object result = errorResult;

            try
            {
                Primitiva.Model.Template template = JsonSerializer.Deserialize<Primitiva.Model.Template>(body);

                // Only the id from the body is used; every other deserialized field is ignored.
                if (template != null && template.id != 0)
                {
                    // The lookup does not filter on fechaEliminacion, so deleting an already
                    // deleted template finds it and stamps it again.
                    var anterior = dbContext.general_templates.FirstOrDefault(r => r.id.Equals(template.id));

                    if (anterior != null)
                    {
                        anterior.fechaModificacion = DateTime.Now;
                        anterior.fechaEliminacion = DateTime.Now;
                        dbContext.Entry(anterior).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dbContext.SaveChanges();

                        //eliminando referencia en TipoNodoItem
                        //tipoNodoItem
                        var tipoNodoItem = dbContext.general_tiposnodos_items.FirstOrDefault(tni => tni.idTemplate.Equals(anterior.id));

                        // Only the first item with this idTemplate is marked, whether or not it
                        // was already deleted, and its fechaModificacion is left unchanged.
                        if (tipoNodoItem != null)
                        {
                            tipoNodoItem.fechaEliminacion = DateTime.Now;
                            dbContext.Entry(tipoNodoItem).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            dbContext.SaveChanges();
                        }

                        //eliminando los parametros asociados

                        var listaParametrosT = dbContext.general_templates_parametros.Where(pp => pp.idTemplate.Equals(anterior.id)).ToList();

                        // Every parameter row of the template is stamped, including rows already
                        // marked deleted, and each row is saved separately.
                        foreach (var par in listaParametrosT)
                        {
                            par.fechaModificacion = DateTime.Now;
                            par.fechaEliminacion = DateTime.Now;
                            dbContext.Entry(par).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            dbContext.SaveChanges();
                        }

                        // Returns the stored entity carrying its new modification and deletion
                        // dates.
                        result = anterior;
                    }
                    else
                    {
                        errorResult.ErrorMessage = "el template a eliminar no existe";
                        result = errorResult;
                    }
                }
                else
                {
                    errorResult.ErrorMessage = "el objeto template es nulo o su id es cero";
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
