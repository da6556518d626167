/*
 * Checks the miniplan endpoint of the operations service, which returns an operation's flow with
 * its oper. variables replaced by the operation's parameter values. OperacionConNodo builds an
 * operation with a monitor, a primitive and a saved two-node flow. The flow's script, input
 * formula and edge condition all hold text from the caller. Miniplan fetches the plan by operation
 * name. One test adds parameters and checks each substitution; the other expects MINIPLAN-00 for
 * an unknown variable and for an unknown operation.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;
using static Primitiva.Tests.Servicios;

namespace Primitiva.Tests
{
    // Needs the KrakenD stand-in of stubs/krakend listening at KrakenD:Host.
    [Collection("Servicios")]
    public class MiniplanTests
    {
        private readonly Servicios s;
        public MiniplanTests(Servicios servicios)
        {
            s = servicios;
            using var db = s.Db();
            // xUnit builds a new instance for each test while the database is shared, so the oper
            // variable type is inserted only when no row with that prefix exists yet; the tests'
            // oper. references depend on it.
            if (!db.general_tiposvariables.Any(v => v.prefijo == "oper"))
            {
                db.general_tiposvariables.Add(new Model.TipoVariable { nombre = "Operacion", prefijo = "oper", tabla = "operaciones", fechaCreacion = DateTime.Now, fechaModificacion = DateTime.Now });
                db.SaveChanges();
            }
        }

        private (string nombre, int id) OperacionConNodo(string script, string formula, string condicion)
        {
            string nombre = Unico("op");
            int idOperacion = s.CrearOperacion(nombre).GetProperty("id").GetInt32();
            // {{cuenta}} in the url gives one INPUT parameter and {{saldo}} in the output template
            // gives one OUTPUT parameter, so the Single below finds exactly the cuenta input.
            var primitiva = s.CrearPrimitiva(Unico("prim"), "GET", "http://servicio/{{cuenta}}", null, "{\"a\":\"{{saldo}}\"}");
            int entrada;
            using (var db = s.Db()) entrada = db.general_primitivas_parametros.Single(p => p.idPrimitiva == primitiva.id && p.tipoParametro == "INPUT").id;
            // The monitor name and the 2000 ms frequency come back later in the plan's primitiva
            // section.
            Enviar(s.ClienteOperaciones, "api/Operacion", "DO_ADD_MONITORES", new { idOperacion, monitor = "vigilar", idPrimitiva = primitiva.id, frecuenciaMilisegundos = 2000 });
            string a = Guid.NewGuid().ToString(), b = Guid.NewGuid().ToString();
            // Node b binds the cuenta input to the given formula, and the only edge runs from b
            // back to the start node carrying the given condition.
            var flujo = new object[]
            {
                new { id = a, type = "NodeStart", position = new { x = 0, y = 0 }, data = new { nombre = "inicio" } },
                new { id = b, type = "NodeBasic", position = new { x = 1, y = 1 }, data = new { idTipo = primitiva.idItem, tipoNodoFuncional = "PRIMITIVA", nombre = "consulta", idPrimitiva = primitiva.id, script,
                    fields = new[] { new { id = 0, idParametro = entrada, value = new { tipoTransformacion = "FORMULA", formula } } } } },
                new { id = Guid.NewGuid().ToString(), type = "EdgeButton", source = b, target = a, data = new { etiqueta = "vuelta", tipoConexion = "NORMAL", condicion = new { formula = condicion } } }
            };
            Assert.Equal(HttpStatusCode.OK, s.ClienteOperaciones.PostAsJsonAsync("api/SaveFlow?idOperacion=" + idOperacion, flujo).Result.StatusCode);
            return (nombre, idOperacion);
        }

        private (HttpStatusCode, JsonElement) Miniplan(string operacion)
        {
            var respuesta = s.ClienteOperaciones.GetAsync("api/GetMiniplan?operacion=" + operacion).Result;
            return (respuesta.StatusCode, Leer(respuesta));
        }

        [Fact]
        public void MiniplanConVariablesResueltas()
        {
            // Expected substitutions: text parameters become quoted literals and the LOGICO value
            // "1" becomes true, so "oper.activo && x" turns into "true && x" while the unknown x
            // stays as written.
            var op = OperacionConNodo("r = oper.saludo + oper.saludo2;", "oper.activo && x", "oper.saludo == \"hola\"");
            int logico;
            // The LOGICO type id is looked up by name rather than fixed in the test.
            using (var db = s.Db()) logico = db.general_tiposdatos.Single(t => t.nombre == "LOGICO").id;
            Enviar(s.ClienteOperaciones, "api/Operacion", "DO_ADD_PARAMETROS", new { idOperacion = op.id, nombre = "saludo", idTipoDato = 1, valor = "hola" });
            Enviar(s.ClienteOperaciones, "api/Operacion", "DO_ADD_PARAMETROS", new { idOperacion = op.id, nombre = "activo", idTipoDato = logico, valor = "1" });
            Enviar(s.ClienteOperaciones, "api/Operacion", "DO_ADD_PARAMETROS", new { idOperacion = op.id, nombre = "saludo2", idTipoDato = 1, valor = "chau" });

            var (status, plan) = Miniplan(op.nombre);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(op.id, plan.GetProperty("idOperacion").GetInt32());
            // Only the primitive node is checked here; the start node is named inicio.
            var nodo = plan.GetProperty("nodos").EnumerateArray().Single(n => n.GetProperty("nombre").GetString() == "consulta");
            Assert.Equal("r = \"hola\" + \"chau\";", nodo.GetProperty("script").GetString());
            Assert.Equal("PRIMITIVA", nodo.GetProperty("tipoNodoFuncional").GetString());
            Assert.Equal("vigilar", nodo.GetProperty("primitiva").GetProperty("monitor").GetString());
            Assert.Equal(2000, nodo.GetProperty("primitiva").GetProperty("frecuenciaMilisegundos").GetInt32());
            var parametros = nodo.GetProperty("parametros").EnumerateArray().ToList();
            Assert.Equal("true && x", parametros.Single(p => p.GetProperty("nombre").GetString() == "cuenta").GetProperty("formula").GetString());
            Assert.Contains(parametros, p => p.GetProperty("nombre").GetString() == "saldo" && p.GetProperty("tipoParametro").GetString() == "OUTPUT");
            // Assert.Single also fails if the node lists anything besides the one edge added in
            // OperacionConNodo.
            var conexion = Assert.Single(nodo.GetProperty("conexiones").EnumerateArray());
            Assert.Equal("\"hola\" == \"hola\"", conexion.GetProperty("condicion").GetProperty("formula").GetString());
        }

        [Fact]
        public void MiniplanConVariableDesconocidaOOperacionInexistente()
        {
            // No parameter named noexiste is ever added, so resolving the script is expected to
            // fail with 400.
            var op = OperacionConNodo("r = oper.noexiste;", "1", "true");
            var (status, error) = Miniplan(op.nombre);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("MINIPLAN-00", error.GetProperty("errorCode").GetString());

            (status, error) = Miniplan(Unico("nadie"));
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("MINIPLAN-00", error.GetProperty("errorCode").GetString());
        }
    }
}
