/*
 * Exposes a POST endpoint that passes the raw JSON body, with the injected database context, cache
 * and configuration, to PrimitivaAction.EjecutarPrimitiva. The returned object then becomes a
 * redirect, a 400 or a 200 response.
 */
using System;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Primitiva.BusinessLogicPrimitiva;
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using Microsoft.Extensions.Configuration;

namespace PrimitivaInterna.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PrimitivaController : ControllerBase
    {
        private ICache _cache;
        private IConfiguration _configuration;
        private DBContext _context;
        public PrimitivaController(ICache cache, DBContext context, IConfiguration configuration)
        {
            _cache = cache;
            _context = context;
            _configuration = configuration;
        }

        [HttpPost]
        public IActionResult PostAsync([FromBody] JsonElement model)
        {
            // Turns the bound JSON object back into its JSON text, which is the form
            // EjecutarPrimitiva takes.
            var request = model.ToString();
            PrimitivaAction action = new PrimitivaAction();
            var result = action.EjecutarPrimitiva(_context, _cache, _configuration, request);

            // This runs before the error test, so any result whose text begins with the configured
            // host is redirected. The host setting must exist, because StartsWith rejects null.
            if (result.ToString().StartsWith(_configuration["KrakenD:Host"]))
            {
                return Redirect(result.ToString());
            }

            if (result is ErrorResult)
            {
                return BadRequest(result);
            }
            return Ok(result);
        }
    }
}
