/*
 * Updates an existing template from the JSON body, then brings its related rows in line with the
 * new text. It adds INPUT and OUTPUT parameter rows for found names that have no live row yet. It
 * keeps the UI item in general_tiposnodos_items in step with tipoTemplate: updating or creating it
 * for non-"CAMPO" templates, and removing it when a template changes to "CAMPO". Each SaveChanges
 * applies on its own, in order. The returned template is replaced by a URL in PrimitivaAction.
 */
using Microsoft.AspNetCore.Mvc;
using Primitiva.ModelPrimitiva;
using System;
using System.Collections.Generic;
using System.Linq;
using Primitiva.Model;
using System.Text.Json;
using Primitiva.Cache;

namespace Primitiva.BusinessLogicTemplate
{
    public class DO_UPDATE : IPrimitiva
    {
        public object Execute(Model.DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorCode = "DO_UPDATE", ErrorMessage = "No se encuentra el template a modificar" };
            object result = errorResult;

            try
            {
                Primitiva.Model.Template template = JsonSerializer.Deserialize<Primitiva.Model.Template>(body);
                var templateNombreAnterior = "";
                // Holds the stored tipoTemplate before it is overwritten, so the CAMPO branch
                // below can tell a template that has just become "CAMPO" from one that already
                // was.
                var templateTipoTemplate = "";

                if (template != null && template.id != 0)
                {
                    // The lookup ignores fechaEliminacion, so a soft-deleted template can be
                    // updated; clearing fechaEliminacion below restores it.
                    var anterior = dbContext.general_templates.FirstOrDefault(r => r.id.Equals(template.id));

                    if (anterior != null)
                    {
                        templateNombreAnterior = anterior.nombre;
                        templateTipoTemplate = anterior.tipoTemplate;

                        // Only these fields are copied from the body; fechaCreacion and the rest
                        // keep their stored values. A field absent from the body carries whatever
                        // a newly deserialized Template holds, and that value overwrites the
                        // stored one.
                        anterior.idTemplateOriginal = template.idTemplateOriginal;
                        anterior.titulo = template.titulo;
                        anterior.descripcion = template.descripcion;
                        anterior.nombre = template.nombre;
                        anterior.template = template.template;
                        anterior.jsonMock = template.jsonMock;
                        anterior.tipoTemplate = template.tipoTemplate;
                        anterior.fechaModificacion = DateTime.Now;
                        anterior.fechaEliminacion = null;

                        dbContext.Entry(anterior).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        // Saved before the parameter pass, so the new text and fields stay stored
                        // even if a later step throws and the error result is returned.
                        dbContext.SaveChanges();

                        //recalcular los parametros - INPUT
                        var pattern = "{{((\\w*)(.\\w+|\\[\\d+\\])+?)}}";
                        // Scans the new text just copied into anterior. Rows are only ever added
                        // here: parameters whose names no longer occur in the text are left as
                        // they are.
                        var listaParametros = ModelPrimitiva.GetParameters.Get(anterior.template, pattern);

                        foreach (var par in listaParametros)
                        {
                            // Names containing "|" are skipped and never get an INPUT row; the
                            // OUTPUT pass below has no such filter.
                            if (par.IndexOf("|") == -1)
                            {
                                //valido si el parametro ya existe
                                var existe = dbContext.general_templates_parametros.FirstOrDefault(tempPar => tempPar.nombre.Equals(par) && tempPar.idTemplate.Equals(anterior.id)
                                                                                                               && tempPar.fechaEliminacion == null
                                                                                                               && tempPar.tipoParametro.Equals("INPUT"));
                                // Only a live INPUT row with the same nombre on this template
                                // counts as existing. A soft-deleted one does not, so a name whose
                                // row was deleted gets a fresh row rather than being restored.
                                if (existe == null)
                                {
                                    Primitiva.Model.TemplateParametro templateParametro = new Primitiva.Model.TemplateParametro()
                                    {
                                        descripcion = "",
                                        idTemplate = anterior.id,
                                        nombre = par,
                                        idTipoDato = 1,
                                        tipoParametro = "INPUT"
                                    };

                                    dbContext.general_templates_parametros.Add(templateParametro);
                                    dbContext.SaveChanges();
                                }
                            }
                        }

                        //recalcular los parametros - OUTPUT
                        var patternSalida = "name=\\\"((\\w*)(.\\w+|\\[\\d+\\])+?)\\\"";
                        var listaSalidas = ModelPrimitiva.GetParameters.Get(anterior.template, patternSalida);

                        foreach (var par in listaSalidas)
                        {
                            //valido si el parametro ya existe
                            var existe = dbContext.general_templates_parametros.FirstOrDefault(tempPar => tempPar.nombre.Equals(par) && tempPar.idTemplate.Equals(anterior.id)
                                                                                                           && tempPar.fechaEliminacion == null
                                                                                                           && tempPar.tipoParametro.Equals("OUTPUT"));
                            // The same rule as for inputs, checked against live OUTPUT rows of
                            // this template only.
                            if (existe == null)
                            {
                                Primitiva.Model.TemplateParametro templateParametro = new Primitiva.Model.TemplateParametro()
                                {
                                    descripcion = "",
                                    idTemplate = anterior.id,
                                    nombre = par,
                                    idTipoDato = 1,
                                    tipoParametro = "OUTPUT"
                                };

                                dbContext.general_templates_parametros.Add(templateParametro);
                                dbContext.SaveChanges();
                            }
                        }

                        //si no es campo
                        if (anterior.tipoTemplate != "CAMPO")
                        {
                            // The item is found by idTemplate alone, whatever its nombre or
                            // deletion date, so the linked item is reused and undeleted. For
                            // example, renaming the template renames that item instead of adding
                            // another.
                            var tipoNodoItem = dbContext.general_tiposnodos_items.FirstOrDefault(tni => tni.idTemplate.Equals(anterior.id));
                            //si ya lo habia agregado lo hago modificar
                            if (tipoNodoItem != null)
                            {
                                tipoNodoItem.nombre = anterior.nombre;
                                tipoNodoItem.descripcion = anterior.descripcion;
                                tipoNodoItem.titulo = anterior.titulo;
                                tipoNodoItem.fechaEliminacion = null;

                                dbContext.Entry(tipoNodoItem).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                dbContext.SaveChanges();
                            }
                            else
                            { //si es la primera vez creo el tipoNodoItem
                                // Reached when no item is linked yet, such as after a template
                                // moves from "CAMPO" to another type. If no node type has tipoNodo
                                // "NodeUI", no item is created and the update still succeeds.
                                var tipoNodo = dbContext.general_tiposnodos.FirstOrDefault(tn => tn.tipoNodo.Equals("NodeUI"));

                                if (tipoNodo != null)
                                {
                                    // At this point template and anterior share the same id,
                                    // nombre, descripcion and titulo, because those fields were
                                    // just copied from template.
                                    Primitiva.Model.TipoNodoItem tipoNodoItemTemplate = new Primitiva.Model.TipoNodoItem()
                                    {
                                        idTipoNodo = tipoNodo.id,
                                        nombre = template.nombre,
                                        tipoNodoFuncional = "UI",
                                        descripcion = template.descripcion,
                                        idTemplate = template.id,
                                        titulo = template.titulo
                                    };

                                    dbContext.general_tiposnodos_items.Add(tipoNodoItemTemplate);
                                    dbContext.SaveChanges();
                                }
                            }

                        }
                        else //si es campo valido que quizas ya existia y se convierte a campo
                        {
                            // Only a change into "CAMPO" removes the item; a template that was
                            // already "CAMPO" is left alone.
                            if (templateTipoTemplate != "CAMPO")
                            {
                                var tipoNodoItem = dbContext.general_tiposnodos_items.FirstOrDefault(tni => tni.idTemplate.Equals(anterior.id));
                                if (tipoNodoItem != null)
                                {
                                    try
                                    {
                                        // Unlike the soft deletes elsewhere, this removes the row
                                        // outright instead of stamping fechaEliminacion.
                                        dbContext.general_tiposnodos_items.Remove(tipoNodoItem);
                                        dbContext.SaveChanges();
                                    }
                                    catch (Exception)
                                    {
                                        //no importa el error al quitar el tipoNodoItem
                                    }
                                }

                            }
                        }

                        // Returns the tracked entity, which PrimitivaAction turns into the
                        // template's full URL.
                        result = anterior;
                    }
                    else
                    {
                        errorResult.ErrorMessage = "el template a modificar no existe";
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
