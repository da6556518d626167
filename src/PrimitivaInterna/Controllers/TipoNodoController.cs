/*
 * Accepts a JSON body on POST and passes its text, with the database context and cache, to
 * PrimitivaAction.EjecutarPrimitiva from Primitiva.BusinessLogicTipoNodo. It answers 400 for an
 * ErrorResult and 200 otherwise.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Primitiva.BusinessLogicTipoNodo;
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;

namespace PrimitivaInterna.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class TipoNodoController : ControllerBase
    {
        private ICache _cache;
        private DBContext _context;
        public TipoNodoController(ICache cache, DBContext context)
        {
            _cache = cache;
            _context = context;
        }

        [HttpPost]
        public IActionResult PostAsync([FromBody] JsonElement model)
        {
            var request = model.ToString();
            PrimitivaAction action = new PrimitivaAction();
            // Unlike the primitive and template endpoints, no configuration is passed here and no
            // redirect check is made.
            var result = action.EjecutarPrimitiva(_context, _cache, request);

            if (result is ErrorResult)
            {
                return BadRequest(result);
            }
            return Ok(result);
        }
    }
}
