/*
 * Answers GET requests by asking GetFlowHelper for the flow of the operation id taken from the
 * query string. It returns 400 when the helper yields an ErrorResult and 200 with the result
 * otherwise.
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
    public class GetFlowController : ControllerBase
    {
        private DBContext dbContext;
        public GetFlowController(DBContext context)
        {
            dbContext = context;
        }

        [HttpGet]
        public IActionResult Get(int idOperacion)
        {
            var helper = new GetFlowHelper();
            // A new helper is created for each request and given the request-scoped context.
            var result = helper.GetFlow(dbContext, idOperacion);

            if (result is ErrorResult)
            {
                return BadRequest(result);
            }
            return Ok(result);
        }
    }
}
