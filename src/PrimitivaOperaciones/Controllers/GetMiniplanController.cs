/*
 * Answers GET requests by asking GetMiniplanHelper for the miniplan named by the operacion query
 * value. It replies 400 for an ErrorResult and 200 with the result otherwise.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Primitiva.Helpers;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;

namespace PrimitivaOperaciones.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetMiniplanController : ControllerBase
    {
        private DBContext dbContext;
        public GetMiniplanController(DBContext context)
        {
            dbContext = context;
        }

        [HttpGet]
        public IActionResult Get(string operacion)
        {
            var helper = new GetMiniplanHelper();
            // operacion is passed on as received, so it may be null when the query string lacks
            // it.
            var result = helper.GetMiniplan(dbContext, operacion);

            if (result is ErrorResult)
            {
                return BadRequest(result);
            }
            return Ok(result);
        }
    }
}
