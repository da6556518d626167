/*
 * Takes a JSON body on POST and sends its text, with the database context and cache, to
 * PrimitivaAction.EjecutarPrimitiva from Primitiva.BusinessLogic. It replies 400 with the error
 * for an ErrorResult and 200 with the result otherwise.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Primitiva.BusinessLogic;
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;

namespace PrimitivaOperaciones.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class OperacionController : ControllerBase
    {
        private ICache _cache;
        private DBContext _context;
        public OperacionController(ICache cache, DBContext context)
        {
            _cache = cache;
            _context = context;
        }

        [HttpPost]
        public IActionResult PostAsync([FromBody] JsonElement model)
        {
            // EjecutarPrimitiva receives the body as JSON text rather than as the parsed element.
            var request = model.ToString();
            PrimitivaAction action = new PrimitivaAction();
            var result = action.EjecutarPrimitiva(_context, _cache, request);

            if (result is ErrorResult)
            {
                return BadRequest(result);
            }
            return Ok(result);
        }
    }
}
