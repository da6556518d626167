/*
 * Creates a new template from the JSON body inside one database transaction. It saves the
 * template, then adds an INPUT parameter row for each placeholder the input pattern finds in its
 * text and an OUTPUT parameter row for each name the output pattern finds. Unless tipoTemplate is
 * "CAMPO", it also adds a UI item to general_tiposnodos_items when no live item has the same
 * nombre. Execute returns the saved template, or the ErrorResult when the body is refused or any
 * step throws.
 */
using Microsoft.AspNetCore.Mvc;
using Primitiva.ModelPrimitiva;
using System;
using System.Linq;
using Primitiva.Model;
using System.Text.Json;
using Primitiva.Cache;

namespace Primitiva.BusinessLogicTemplate
{
    public class DO_CREATE : IPrimitiva
    {
        public object Execute(Model.DBContext dbContext, ICache cache, Header header, string body)
        {
            // Every failure path returns this one ErrorResult instance: only ErrorMessage changes,
            // and ErrorCode stays "DO_CREATE".
            var errorResult = new ErrorResult() { ErrorMessage = "No se puede crear el template", ErrorCode = "DO_CREATE" };
            object result = errorResult;

            try
            {
                Primitiva.Model.Template template = JsonSerializer.Deserialize<Primitiva.Model.Template>(body);

                // An id of 0 marks a new row, so a body carrying any other id is refused here
                // instead of being treated as an update.
                if (template != null && template.id == 0)
                {
                    // Because this is declared with using, an exception before Commit disposes the
                    // uncommitted transaction. That rolls back the template, its parameters and
                    // the UI item together, and the catch returns the error.
                    using var transaccion = dbContext.Database.BeginTransaction();
                    // The creation date comes from the server clock, and any deletion date sent in
                    // the body is cleared.
                    template.fechaCreacion = DateTime.Now;
                    template.fechaEliminacion = null;

                    dbContext.general_templates.Add(template);
                    // This save assigns the generated id, which the parameter rows and the UI item
                    // below need as idTemplate. Reload then refreshes the entity from the
                    // database.
                    dbContext.SaveChanges();
                    dbContext.Entry(template).Reload();

                    // Set early, but if a later step throws, the catch replaces it with the error
                    // result.
                    result = template;

                    // Matches double-brace placeholders such as {{cliente.nombre}} or
                    // {{items[0]}}: a word followed by one or more dotted or indexed parts. Which
                    // text is returned for each match is decided by GetParameters.Get.
                    var pattern = "{{((\\w*)(.\\w+|\\[\\d+\\])+?)}}";
                    var listaParametros = ModelPrimitiva.GetParameters.Get(template.template, pattern);

                    // No check for an existing row is made here, unlike in DO_UPDATE, so each
                    // returned name produces one new INPUT row.
                    foreach (var param in listaParametros)
                    {
                        Primitiva.Model.TemplateParametro templateParametro = new Primitiva.Model.TemplateParametro()
                        {
                            descripcion = "",
                            idTemplate = template.id,
                            nombre = param,
                            idTipoDato = 1,
                            tipoParametro = "INPUT"
                        };

                        dbContext.general_templates_parametros.Add(templateParametro);
                        dbContext.SaveChanges();
                    }

                    // Matches name="..." attributes with the same dotted or indexed shape, e.g.
                    // name="cliente.email", and each name returned becomes an OUTPUT row.
                    var patternSalida = "name=\\\"((\\w*)(.\\w+|\\[\\d+\\])+?)\\\"";
                    var listaSalidas = ModelPrimitiva.GetParameters.Get(template.template, patternSalida);

                    foreach (var param in listaSalidas)
                    {
                        Primitiva.Model.TemplateParametro templateParametro = new Primitiva.Model.TemplateParametro()
                        {
                            descripcion = "",
                            idTemplate = template.id,
                            nombre = param,
                            idTipoDato = 1,
                            tipoParametro = "OUTPUT"
                        };

                        dbContext.general_templates_parametros.Add(templateParametro);
                        dbContext.SaveChanges();
                    }

                    // A null tipoTemplate also differs from "CAMPO", so it gets a UI item too.
                    if (template.tipoTemplate != "CAMPO")
                    {
                        // If a live UI item with this nombre already exists, nothing is added, and
                        // that item is not relinked to the new template.
                        var tipoNodoItem = dbContext.general_tiposnodos_items.FirstOrDefault(tni => tni.nombre.Equals(template.nombre) && tni.tipoNodoFuncional.Equals("UI") && tni.fechaEliminacion == null);

                        if (tipoNodoItem == null)
                        {
                            Primitiva.Model.TipoNodoItem tipoNodoItemTemplate = new Primitiva.Model.TipoNodoItem()
                            {
                                idTipoNodo = 10,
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
                    // Reached only when every save above succeeded; until then nothing is visible
                    // outside the transaction.
                    transaccion.Commit();
                }
                else
                {
                    errorResult.ErrorMessage = "el objeto template es nulo o su id no es cero";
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
