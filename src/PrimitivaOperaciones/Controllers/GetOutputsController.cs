/*
 * Returns the output parameters of either a primitive or a template, each with its name,
 * description and data type name. Which one is chosen depends on the id the POST body carries.
 * idPrimitiva takes precedence, and idTemplate is read only when idPrimitiva is absent or empty.
 * With neither id, the response is 200 with an empty list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.Helpers;

namespace PrimitivaOperaciones.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetOutputsController : ControllerBase
    {
        private DBContext dbContext;
        public GetOutputsController(DBContext context)
        {
            dbContext = context;
        }

        [HttpPost]
        public IActionResult Get([FromBody] JsonElement model)
        {
            // The boolean results of TryGetProperty are ignored, and absence is detected further
            // down through each element's text.
            model.TryGetProperty("idPrimitiva", out var idPrimitiva);
            model.TryGetProperty("idTemplate", out var idTemplate);

            int? _idPrimitiva = null;
            int? _idTemplate = null;

            OutputsReturn outputsReturn = new OutputsReturn();
            outputsReturn.value = new List<Output>();
            
            if (!string.IsNullOrEmpty(idPrimitiva.ToString()))
            {
                // Parses the element's text, so a JSON number 12 and the string "12" both give 12.
                // Text such as "abc" makes int.Parse throw.
                _idPrimitiva = int.Parse(idPrimitiva.ToString());
                // Keeps only rows for this id that have tipoParametro OUTPUT and a null
                // fechaEliminacion.
                var parametros = dbContext.general_primitivas_parametros
                .Where(gpp => gpp.idPrimitiva.Equals(_idPrimitiva) && gpp.tipoParametro.Equals("OUTPUT") && gpp.fechaEliminacion == null)
                .ToList();

                foreach (var parametro in parametros)
                {
                    // Runs one lookup per parameter, and a matching general_tiposdatos row is
                    // needed before tipoDato.nombre can be read.
                    var tipoDato = dbContext.general_tiposdatos.FirstOrDefault(td => td.id.Equals(parametro.idTipoDato));
                    outputsReturn.value.Add(new Output
                    {
                        nombre = parametro.nombre,
                        descripcion = parametro.descripcion,
                        tipoDato = tipoDato.nombre
                    });
                }
            }

            else if (!string.IsNullOrEmpty(idTemplate.ToString()))
            {
                // idTemplate follows the same parsing rules as idPrimitiva.
                _idTemplate = int.Parse(idTemplate.ToString());
                var parametros = dbContext.general_templates_parametros
                .Where(gpp => gpp.idTemplate.Equals(_idTemplate) && gpp.tipoParametro.Equals("OUTPUT") && gpp.fechaEliminacion == null)
                .ToList();

                foreach (var parametro in parametros)
                {
                    var tipoDato = dbContext.general_tiposdatos.FirstOrDefault(td => td.id.Equals(parametro.idTipoDato));
                    outputsReturn.value.Add(new Output
                    {
                        nombre = parametro.nombre,
                        descripcion = parametro.descripcion,
                        tipoDato = tipoDato.nombre
                    });
                }
            }

            return Ok(outputsReturn);
        }
    }
}
