/*
 * Builds the editor's catalogue of active node types. Get reads the non-deleted node types,
 * ordered by title and then name, and appends each one to the response together with its items
 * (NodeStart items are left out). It then fills each item's input fields in one of two ways. For
 * PRIMITIVA types, the fields are the primitive's active INPUT parameters. For UI types,
 * processTemplateParameters walks the template's INPUT parameters and follows template-typed ones
 * into nested templates, but not into one that it is already inside. Both paths write to the last node type and its last item in the response,
 * so each item must be appended before its fields are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;

namespace PrimitivaOperaciones.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class TiposNodosFullController : ControllerBase
    {
        /// <summary>
        /// Set once by the constructor. Every query in Get and processTemplateParameters goes
        /// through this context.
        /// </summary>
        private DBContext dbContext;
        public TiposNodosFullController(DBContext context)
        {
            dbContext = context;
        }

        [HttpGet]
        public IActionResult Get()
        {
            // value starts as an empty list, so a table with no active node types returns an empty
            // array rather than null.
            TipoNodoResponse tnr = new TipoNodoResponse();
            tnr.value = new List<TipoNodoFull>();

            try
            {
                // Rows with a fechaEliminacion are treated as deleted and left out. ToList reads
                // all rows first, so the per-type queries in the loop do not run while this result
                // is still being read.
                List<TipoNodo> tiposNodos = dbContext.general_tiposnodos.Where(tn => tn.fechaEliminacion == null).OrderBy(tn => tn.titulo).ThenBy(tn => tn.nombre).ToList();
                foreach (TipoNodo tn in tiposNodos)
                {
                    // The type added here is later reached as value[Count - 1], so the items loop
                    // below must finish before the next type is added.
                    tnr.value.Add(new TipoNodoFull()
                    {
                        colorFondo = tn.colorFondo,
                        colorFrente = tn.colorFrente,
                        id = tn.id,
                        imagen = tn.imagen,
                        nombre = tn.nombre,
                        tipoNodo = tn.tipoNodo,
                        tipoNodoFuncional = tn.tipoNodoFuncional,
                        titulo = tn.titulo,
                        tipos = new List<TipoNodoFullItem>()
                    });
                    List<TipoNodoItem> tis = dbContext.general_tiposnodos_items.Where(tni => tni.idTipoNodo.Equals(tn.id)).OrderBy(tn => tn.titulo).ThenBy(tn => tn.nombre).ToList();
                    foreach (TipoNodoItem tni in tis)
                    {
                        // The null check comes first, so Equals is never called on a null
                        // tipoNodo; items with no tipoNodo are kept.
                        if (tni.tipoNodo == null || !tni.tipoNodo.Equals("NodeStart"))
                        {
                            // Each item starts with no primitive, no template, transitorio 0 and
                            // no fields. The switch below fills in only what the parent type calls
                            // for.
                            tnr.value[tnr.value.Count - 1].tipos.Add(new TipoNodoFullItem()
                            {
                                id = tni.id,
                                nombre = tni.nombre,
                                titulo = tni.titulo,
                                tipoNodoFuncional = tni.tipoNodoFuncional,
                                tipoNodo = tni.tipoNodo,
                                idPrimitiva = null,
                                idTemplate = null,
                                transitorio = 0,
                                fields = new List<ParametroResponse>(),
                                descripcion = tni.descripcion,
                                idTipoNodo = tni.idTipoNodo
                            });

                            // The switch uses the parent node type's tipoNodoFuncional, not the
                            // item's. Any value other than PRIMITIVA or UI leaves the item with an
                            // empty fields list.
                            switch (tn.tipoNodoFuncional)
                            {
                                case "PRIMITIVA":
                                    // value[Count - 1].tipos[Count - 1] is the item appended just
                                    // above.
                                    tnr.value[tnr.value.Count - 1].tipos[tnr.value[tnr.value.Count - 1].tipos.Count - 1].idPrimitiva = tni.idPrimitiva;
                                    // Only parameters with tipoParametro "INPUT" and no
                                    // fechaEliminacion become fields. They come in the order the
                                    // database returns them, because there is no OrderBy.
                                    List<PrimitivaParametro> parametros = dbContext.general_primitivas_parametros.Where(p => p.idPrimitiva.Equals(tni.idPrimitiva) && p.tipoParametro.Equals("INPUT") && p.fechaEliminacion == null).ToList();
                                    foreach (PrimitivaParametro parametro in parametros)
                                    {
                                        tnr.value[tnr.value.Count - 1].tipos[tnr.value[tnr.value.Count - 1].tipos.Count - 1].fields.Add(new ParametroResponse()
                                        {
                                            id = parametro.id,
                                            nombre = parametro.nombre,
                                            descripcion = parametro.descripcion
                                        });
                                    }
                                    break;

                                case "UI":
                                    tnr.value[tnr.value.Count - 1].tipos[tnr.value[tnr.value.Count - 1].tipos.Count - 1].idTemplate = tni.idTemplate;
                                    // The helper appends to the last item of the last type, which
                                    // is the one just added. It returns the same response object,
                                    // so the reassignment keeps tnr unchanged.
                                    tnr = processTemplateParameters(tni.idTemplate, tnr);
                                    break;
                            }
                        }
                    }
                }

                return Ok(tnr);
            }
            catch(Exception error)
            {
                // Any exception, including one from the helper, throws away the partial response
                // and gives a 400 with code ERROR-00 and the exception message.
                return BadRequest(new ErrorResult()
                {
                    ErrorCode = "ERROR-00",
                    ErrorMessage = error.Message
                });
            }
        }

        /// <summary>
        /// Adds a template's active INPUT parameters as fields of the current item, flattening
        /// nested templates depth-first. Example: template A has x (a plain type) and y (TEMPLATE,
        /// related to B), and B has z. The fields come out as x, z, or z, x, depending on query
        /// order. The template-typed parameter y is never a field itself. A parameter related to
        /// A itself, or to a template that contains A, is skipped.
        /// </summary>
        private TipoNodoResponse processTemplateParameters(int? idTemplate, TipoNodoResponse tnr, List<int?> templatesEnCurso = null)
        {
            templatesEnCurso = new List<int?>(templatesEnCurso ?? new List<int?>()) { idTemplate };
            List<TemplateParametro> parametrosTemplate = dbContext.general_templates_parametros.Where(p => p.idTemplate.Equals(idTemplate) && p.tipoParametro.Equals("INPUT") && p.fechaEliminacion == null).ToList();
            foreach (TemplateParametro parametro in parametrosTemplate)
            {
                // If no data-type row matches, tipoDato is null and the next line throws; Get
                // turns that into the ERROR-00 response.
                TipoDato tipoDato = dbContext.general_tiposdatos.FirstOrDefault(td => td.id.Equals(parametro.idTipoDato));
                if (tipoDato.tipoPrimitivo.Equals("TEMPLATE") || tipoDato.tipoPrimitivo.Equals("ARRAY_TEMPLATE"))
                {
                    // A template-typed parameter with no related template, or related to one that is
                    // being walked already, adds nothing, not even a field for itself.
                    if (parametro.idTemplateRelacionado != null && !templatesEnCurso.Contains(parametro.idTemplateRelacionado))
                    {
                        tnr = processTemplateParameters(parametro.idTemplateRelacionado, tnr, templatesEnCurso);
                    }
                }
                else
                {
                    // Same target as the caller: the last item of the last node type.
                    tnr.value[tnr.value.Count - 1].tipos[tnr.value[tnr.value.Count - 1].tipos.Count - 1].fields.Add(new ParametroResponse()
                    {
                        id = parametro.id,
                        nombre = parametro.nombre,
                        descripcion = parametro.descripcion
                    });
                }
            }
            return tnr;
        }
    }
}
