/*
 * End-to-end tests of the internal service's create, update and delete commands for node types,
 * primitives, templates and their parameters. Each request goes through Interna, which sends a
 * body and a command name such as DO_CREATE or DO_ADD_ENTRADAS to a route, with an optional
 * transaction id. Results are checked through the HTTP status, the JSON reply and the database.
 * Deletes are soft, so the tests check fechaEliminacion rather than row absence. Template outputs
 * are read back through the operations service's GetOutputs endpoint.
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
    [Collection("Servicios")]
    public class InternaTests
    {
        private readonly Servicios s;
        public InternaTests(Servicios servicios) { s = servicios; }

        /// <summary>
        /// Returns the status, the parsed JSON and the raw response; the raw response is needed to
        /// read the Location header of redirects.
        /// </summary>
        private (HttpStatusCode status, JsonElement json, System.Net.Http.HttpResponseMessage respuesta) Interna(string ruta, string primitive, object body, string tx = null) =>
            Enviar(s.ClienteInterna, ruta, primitive, body, tx);

        /// <summary>
        /// Only parameters without fechaEliminacion are returned, sorted by name in memory so
        /// comparisons ignore insertion order.
        /// </summary>
        private string[] Parametros(int idPrimitiva, string tipo)
        {
            using var db = s.Db();
            return db.general_primitivas_parametros.Where(p => p.idPrimitiva == idPrimitiva && p.tipoParametro == tipo && p.fechaEliminacion == null).Select(p => p.nombre).ToList().OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// Names of a template's outputs as GetOutputs reports them, sorted.
        /// </summary>
        private string[] Salidas(int idTemplate) =>
            Leer(s.ClienteOperaciones.PostAsJsonAsync("api/GetOutputs", new { idPrimitiva = (int?)null, idTemplate }).Result)
                .GetProperty("value").EnumerateArray().Select(o => o.GetProperty("nombre").GetString()).OrderBy(n => n).ToArray();

        [Fact]
        public void TiposDeNodoYSusItems()
        {
            // The create reply carries the new node type's id, which every later command in this
            // test uses.
            var creado = Interna("api/TipoNodo", "DO_CREATE", new { nombre = Unico("tn"), titulo = "T", tipoNodo = "NodeBasic", tipoNodoFuncional = "PRIMITIVA" });
            Assert.Equal(HttpStatusCode.OK, creado.status);
            int id = creado.json.GetProperty("id").GetInt32();
            // The update sends the full record; its new colorFondo is checked in the database
            // below.
            Assert.Equal(HttpStatusCode.OK, Interna("api/TipoNodo", "DO_UPDATE", new { id, nombre = "n", titulo = "T2", tipoNodo = "NodeBasic", tipoNodoFuncional = "PRIMITIVA", colorFondo = "#000" }).status);

            int item = Interna("api/TipoNodo", "DO_ADD_NODOS", new { idTipoNodo = id, nombre = "i", titulo = "I" }).json.GetProperty("id").GetInt32();
            int otro = Interna("api/TipoNodo", "DO_ADD_NODOS", new { idTipoNodo = id, nombre = "j", titulo = "J" }).json.GetProperty("id").GetInt32();
            Assert.Equal(HttpStatusCode.OK, Interna("api/TipoNodo", "DO_UPDATE_NODOS", new { id = item, idTipoNodo = id, nombre = "i2", titulo = "I2" }).status);
            // Deleting an item only sets its fechaEliminacion, as the check below shows.
            Assert.Equal(HttpStatusCode.OK, Interna("api/TipoNodo", "DO_DELETE_NODOS", new { id = otro }).status);
            using (var db = s.Db())
            {
                Assert.Equal("#000", db.general_tiposnodos.Single(t => t.id == id).colorFondo);
                Assert.Equal("i2", db.general_tiposnodos_items.Single(i => i.id == item).nombre);
                Assert.NotNull(db.general_tiposnodos_items.Single(i => i.id == otro).fechaEliminacion);
            }

            // Deleting the node type also soft-deletes its remaining item, which the next block
            // checks.
            Assert.Equal(HttpStatusCode.OK, Interna("api/TipoNodo", "DO_DELETE", new { id }).status);
            using (var db = s.Db())
            {
                Assert.NotNull(db.general_tiposnodos.Single(t => t.id == id).fechaEliminacion);
                Assert.NotNull(db.general_tiposnodos_items.Single(i => i.id == item).fechaEliminacion);
            }
        }

        [Fact]
        public void CrearPrimitivaEncuentraSusParametrosYSuTipoDeNodo()
        {
            // For GET, the body placeholder {{ignorado}} does not become an INPUT: only URL
            // placeholders do. The placeholders in the output template become OUTPUT parameters.
            var get = s.CrearPrimitiva(Unico("prim"), "GET", "http://servicio/{{cuenta}}", "{\"b\":\"{{ignorado}}\"}", "{\"r\":\"{{saldo}}\"}");
            Assert.Equal(new[] { "cuenta" }, Parametros(get.id, "INPUT"));
            Assert.Equal(new[] { "saldo" }, Parametros(get.id, "OUTPUT"));

            // For POST, placeholders in both the URL and the body become INPUT parameters.
            var post = s.CrearPrimitiva(Unico("prim"), "POST", "http://servicio/{{cuenta}}", "{\"b\":\"{{monto}}\"}");
            Assert.Equal(new[] { "cuenta", "monto" }, Parametros(post.id, "INPUT"));

            // A SCRIPT primitive with an empty URL; only its catalogue item's node type is
            // checked, below.
            var script = s.CrearPrimitiva(Unico("prim"), "SCRIPT", "", "{{valor}}");
            // With no method, only the URL placeholder becomes an input, and the item lands under
            // the same node type as POST.
            var sinMetodo = s.CrearPrimitiva(Unico("prim"), null, "http://servicio/{{cuenta}}");
            Assert.Equal(new[] { "cuenta" }, Parametros(sinMetodo.id, "INPUT"));

            // A parameter name longer than its column fails after the primitive is saved: nothing stays.
            string largo = Unico("prim");
            // A 300-character placeholder name makes the create fail with 400, and no primitive
            // row under that name remains.
            Assert.Equal(HttpStatusCode.BadRequest, Interna("api/Primitiva", "DO_CREATE", new { nombre = largo, metodo = "GET", url = "http://servicio/{{" + new string('x', 300) + "}}" }).status);
            using var db = s.Db();
            Assert.False(db.general_primitivas.Any(x => x.nombre == largo));
            // The node type of the catalogue item depends on the method: GET gives 1, POST and a
            // missing method give 9, SCRIPT gives 12.
            Assert.Equal(1, db.general_tiposnodos_items.Single(i => i.id == get.idItem).idTipoNodo);
            Assert.Equal(9, db.general_tiposnodos_items.Single(i => i.id == post.idItem).idTipoNodo);
            Assert.Equal(12, db.general_tiposnodos_items.Single(i => i.id == script.idItem).idTipoNodo);
            Assert.Equal(9, db.general_tiposnodos_items.Single(i => i.id == sinMetodo.idItem).idTipoNodo);
        }

        [Fact]
        public void ModificarPrimitivaRedirigeYAgregaLoNuevo()
        {
            string nombre = Unico("prim");
            var p = s.CrearPrimitiva(nombre, "POST", "http://servicio/{{cuenta}}", "{}", "{\"r\":\"{{saldo}}\"}");
            // The update renames the primitive, adds the body placeholder {{moneda}}, keeps
            // {{saldo}} as output and sets a timeout.
            var r = Interna("api/Primitiva", "DO_UPDATE", new
            {
                id = p.id, nombre = nombre + "_b", titulo = "Nuevo", metodo = "POST", url = "http://servicio/{{cuenta}}", templateBodyJson = "{\"m\":\"{{moneda}}\"}",
                templateBodyJsonOutput = "{\"r\":\"{{saldo}}\"}", tiempoEsperaMilisegundos = 500
            });
            // A successful update answers with a redirect to the primitive's full view, not with
            // 200.
            Assert.Equal(HttpStatusCode.Redirect, r.status);
            Assert.Equal("http://127.0.0.1:8090/primitivas/" + p.id + "/full", r.respuesta.Headers.Location.ToString());
            // The existing cuenta input is kept, moneda is added, and saldo is not duplicated.
            Assert.Equal(new[] { "cuenta", "moneda" }, Parametros(p.id, "INPUT"));
            Assert.Equal(new[] { "saldo" }, Parametros(p.id, "OUTPUT"));
            using var db = s.Db();
            // The catalogue item is renamed together with the primitive.
            Assert.Equal(nombre + "_b", db.general_tiposnodos_items.Single(i => i.id == p.idItem).nombre);
            Assert.Equal(500, db.general_primitivas.Single(x => x.id == p.id).tiempoEsperaMilisegundos);
        }

        [Fact]
        public void BorrarPrimitivaMarcaSuItemYSusParametros()
        {
            string nombre = Unico("prim");
            var p = s.CrearPrimitiva(nombre, "GET", "http://servicio/{{cuenta}}");
            Assert.Equal(HttpStatusCode.OK, Interna("api/Primitiva", "DO_DELETE", new { id = p.id }).status);
            using (var db = s.Db())
            {
                // Deletion marks the primitive, its catalogue item and each of its parameters with
                // fechaEliminacion.
                Assert.NotNull(db.general_primitivas.Single(x => x.id == p.id).fechaEliminacion);
                Assert.NotNull(db.general_tiposnodos_items.Single(i => i.id == p.idItem).fechaEliminacion);
                Assert.All(db.general_primitivas_parametros.Where(x => x.idPrimitiva == p.id).ToList(), x => Assert.NotNull(x.fechaEliminacion));
            }

            // An update brings the primitive back, and its catalogue item with it.
            Assert.Equal(HttpStatusCode.Redirect, Interna("api/Primitiva", "DO_UPDATE", new { id = p.id, nombre, metodo = "GET", url = "http://servicio/{{cuenta}}", tiempoEsperaMilisegundos = 1 }).status);
            // The update cleared the item's fechaEliminacion.
            using (var db = s.Db()) Assert.Null(db.general_tiposnodos_items.Single(i => i.id == p.idItem).fechaEliminacion);
        }

        [Fact]
        public void ParametrosDePrimitiva()
        {
            var p = s.CrearPrimitiva(Unico("prim"), "GET", "http://servicio");
            // DO_ADD_ENTRADAS creates an INPUT and DO_ADD_SALIDAS creates an OUTPUT.
            // DO_ADD_PARAMETROS takes the kind from tipoParametro.
            int entrada = Interna("api/Primitiva", "DO_ADD_ENTRADAS", new { idPrimitiva = p.id, nombre = "a", descripcion = "", idTipoDato = 1 }).json.GetProperty("id").GetInt32();
            int salida = Interna("api/Primitiva", "DO_ADD_SALIDAS", new { idPrimitiva = p.id, nombre = "b", descripcion = "", idTipoDato = 1 }).json.GetProperty("id").GetInt32();
            int otro = Interna("api/Primitiva", "DO_ADD_PARAMETROS", new { idPrimitiva = p.id, nombre = "c", descripcion = "", idTipoDato = 1, tipoParametro = "INPUT" }).json.GetProperty("id").GetInt32();
            Assert.Equal(new[] { "a", "c" }, Parametros(p.id, "INPUT"));
            Assert.Equal(new[] { "b" }, Parametros(p.id, "OUTPUT"));

            Assert.Equal(HttpStatusCode.OK, Interna("api/Primitiva", "DO_UPDATE_ENTRADAS", new { id = entrada, idPrimitiva = p.id, nombre = "a2", idTipoDato = 1 }).status);
            Assert.Equal(HttpStatusCode.OK, Interna("api/Primitiva", "DO_UPDATE_SALIDAS", new { id = salida, idPrimitiva = p.id, nombre = "b2", idTipoDato = 1 }).status);
            // DO_UPDATE_PARAMETROS can change the kind: c moves from INPUT to OUTPUT, as the next
            // two assertions show.
            Assert.Equal(HttpStatusCode.OK, Interna("api/Primitiva", "DO_UPDATE_PARAMETROS", new { id = otro, idPrimitiva = p.id, nombre = "c2", idTipoDato = 1, tipoParametro = "OUTPUT" }).status);
            Assert.Equal(new[] { "a2" }, Parametros(p.id, "INPUT"));
            Assert.Equal(new[] { "b2", "c2" }, Parametros(p.id, "OUTPUT"));

            Assert.Equal(HttpStatusCode.OK, Interna("api/Primitiva", "DO_DELETE_ENTRADAS", new { id = entrada }).status);
            Assert.Equal(HttpStatusCode.OK, Interna("api/Primitiva", "DO_DELETE_SALIDAS", new { id = salida }).status);
            Assert.Equal(HttpStatusCode.OK, Interna("api/Primitiva", "DO_DELETE_PARAMETROS", new { id = otro }).status);
            // The rows still exist, but Parametros skips those with fechaEliminacion, so both
            // lists are empty.
            Assert.Empty(Parametros(p.id, "INPUT"));
            Assert.Empty(Parametros(p.id, "OUTPUT"));
        }

        [Fact]
        public void CrearTemplateEncuentraEntradasSalidasYSuItem()
        {
            // {{nombre}} becomes an INPUT, and the name of the input element becomes an output.
            var t = s.CrearTemplate(Unico("tpl"), "<p>{{nombre}}</p><input name=\"email\"/>");
            using (var db = s.Db())
            {
                Assert.Equal(new[] { "nombre" }, db.general_templates_parametros.Where(p => p.idTemplate == t.id && p.tipoParametro == "INPUT").Select(p => p.nombre).ToArray());
                var item = db.general_tiposnodos_items.Single(i => i.id == t.idItem);
                // A template's item sits under node type 10 with functional type UI, which
                // GetFlowHelper uses to load its fields.
                Assert.Equal(10, item.idTipoNodo);
                Assert.Equal("UI", item.tipoNodoFuncional);
            }
            Assert.Equal(new[] { "email" }, Salidas(t.id));
            // A CAMPO template gets no catalogue item, while a null template type still gets one.
            Assert.Equal(0, s.CrearTemplate(Unico("tpl"), "<p>{{x}}</p>", "CAMPO").idItem);
            Assert.NotEqual(0, s.CrearTemplate(Unico("tpl"), "<p>{{x}}</p>", null).idItem);

            string largo = Unico("tpl");
            // A 300-character placeholder makes the create fail, and no template row with that
            // name remains.
            Assert.Equal(HttpStatusCode.BadRequest, Interna("api/Template", "DO_CREATE", new { nombre = largo, template = "{{" + new string('x', 300) + "}}", tipoTemplate = "PANTALLA" }).status);
            using (var db = s.Db()) Assert.False(db.general_templates.Any(x => x.nombre == largo));
        }

        [Fact]
        public void ModificarTemplateSinCambiosNoDuplicaSalidas()
        {
            string nombre = Unico("tpl"), texto = "<p>{{nombre}}</p><input name=\"email\"/>";
            var t = s.CrearTemplate(nombre, texto);
            // The template text is unchanged and only the title differs.
            var r = Interna("api/Template", "DO_UPDATE", new { id = t.id, nombre, titulo = "Otro", template = texto, tipoTemplate = "PANTALLA" });
            Assert.Equal(HttpStatusCode.Redirect, r.status);
            Assert.Equal("http://127.0.0.1:8090/templates/" + t.id + "/full", r.respuesta.Headers.Location.ToString());
            // Re-saving the same text leaves a single email output, not two.
            Assert.Equal(new[] { "email" }, Salidas(t.id));

            // This update omits tipoTemplate and adds a telefono input element, which becomes a
            // second output.
            Assert.Equal(HttpStatusCode.Redirect, Interna("api/Template", "DO_UPDATE", new { id = t.id, nombre, titulo = "Otro", template = texto + "<input name=\"telefono\"/>" }).status);
            Assert.Equal(new[] { "email", "telefono" }, Salidas(t.id));
            using var db = s.Db();
            // The catalogue item's title follows the template's title.
            Assert.Equal("Otro", db.general_tiposnodos_items.Single(i => i.id == t.idItem).titulo);
        }

        [Fact]
        public void BorrarTemplateYSusParametros()
        {
            string nombre = Unico("tpl");
            var t = s.CrearTemplate(nombre, "<p>{{nombre}}</p>");
            int entrada = Interna("api/Template", "DO_ADD_ENTRADAS", new { idTemplate = t.id, nombre = "a", idTipoDato = 1 }).json.GetProperty("id").GetInt32();
            int salida = Interna("api/Template", "DO_ADD_SALIDAS", new { idTemplate = t.id, nombre = "b", idTipoDato = 1 }).json.GetProperty("id").GetInt32();
            // c is created as an OUTPUT, so the outputs are b and c.
            int otro = Interna("api/Template", "DO_ADD_PARAMETROS", new { idTemplate = t.id, nombre = "c", idTipoDato = 1, tipoParametro = "OUTPUT" }).json.GetProperty("id").GetInt32();
            Assert.Equal(new[] { "b", "c" }, Salidas(t.id));
            Assert.Equal(HttpStatusCode.OK, Interna("api/Template", "DO_UPDATE_SALIDAS", new { id = salida, idTemplate = t.id, nombre = "b2", idTipoDato = 1 }).status);
            // c is switched to INPUT, so after the renames only b2 is left as an output.
            Assert.Equal(HttpStatusCode.OK, Interna("api/Template", "DO_UPDATE_PARAMETROS", new { id = otro, idTemplate = t.id, nombre = "c2", idTipoDato = 1, tipoParametro = "INPUT" }).status);
            Assert.Equal(HttpStatusCode.OK, Interna("api/Template", "DO_UPDATE_ENTRADAS", new { id = entrada, idTemplate = t.id, nombre = "a2", idTipoDato = 1 }).status);
            Assert.Equal(new[] { "b2" }, Salidas(t.id));
            Assert.Equal(HttpStatusCode.OK, Interna("api/Template", "DO_DELETE_SALIDAS", new { id = salida }).status);
            Assert.Equal(HttpStatusCode.OK, Interna("api/Template", "DO_DELETE_ENTRADAS", new { id = entrada }).status);
            Assert.Equal(HttpStatusCode.OK, Interna("api/Template", "DO_DELETE_PARAMETROS", new { id = otro }).status);
            // All three parameters were deleted, so no outputs remain.
            Assert.Empty(Salidas(t.id));

            Assert.Equal(HttpStatusCode.OK, Interna("api/Template", "DO_DELETE", new { id = t.id }).status);
            using var db = s.Db();
            // Deleting the template marks the template, its item and all its parameters.
            Assert.NotNull(db.general_templates.Single(x => x.id == t.id).fechaEliminacion);
            Assert.NotNull(db.general_tiposnodos_items.Single(i => i.id == t.idItem).fechaEliminacion);
            Assert.All(db.general_templates_parametros.Where(x => x.idTemplate == t.id).ToList(), x => Assert.NotNull(x.fechaEliminacion));

            // A new template with the deleted one's name gets its own item; an update brings the old one's back.
            Assert.NotEqual(0, s.CrearTemplate(nombre, "<p>{{nombre}}</p>").idItem);
            // Updating the deleted template clears its item's fechaEliminacion, even though a new
            // template now uses the same name.
            Assert.Equal(HttpStatusCode.Redirect, Interna("api/Template", "DO_UPDATE", new { id = t.id, nombre, template = "<p>{{nombre}}</p>", tipoTemplate = "PANTALLA" }).status);
            using var db2 = s.Db();
            Assert.Null(db2.general_tiposnodos_items.Single(i => i.id == t.idItem).fechaEliminacion);
        }

        /// <summary>
        /// The same error contract is checked on all three command routes.
        /// </summary>
        [Theory]
        [InlineData("api/Primitiva")]
        [InlineData("api/Template")]
        [InlineData("api/TipoNodo")]
        public void ErroresDeLasPrimitivas(string ruta)
        {
            // DO_CREATE with an id set is refused with 400, and errorCode names the command.
            var conId = Interna(ruta, "DO_CREATE", new { id = 5, nombre = "x" });
            Assert.Equal(HttpStatusCode.BadRequest, conId.status);
            Assert.Equal("DO_CREATE", conId.json.GetProperty("errorCode").GetString());
            foreach (var primitive in new[] { "DO_UPDATE", "DO_DELETE" })
            {
                // No row has id int.MaxValue, so update and delete both fail with their own
                // command name as errorCode.
                var r = Interna(ruta, primitive, new { id = int.MaxValue, nombre = "x" });
                Assert.Equal(HttpStatusCode.BadRequest, r.status);
                Assert.Equal(primitive, r.json.GetProperty("errorCode").GetString());
            }
            // The same transaction id is sent twice. The second request is refused with the
            // generic message "Error general" rather than a command-specific error.
            string tx = Guid.NewGuid().ToString();
            Interna(ruta, "DO_DELETE", new { id = int.MaxValue }, tx);
            var repetida = Interna(ruta, "DO_DELETE", new { id = int.MaxValue }, tx);
            Assert.Equal(HttpStatusCode.BadRequest, repetida.status);
            Assert.Equal("Error general", repetida.json.GetProperty("errorMessage").GetString());

            // An unknown command name is refused with 400 and the generic message.
            var desconocida = Interna(ruta, "DO_NADA", new { id = 1 });
            Assert.Equal(HttpStatusCode.BadRequest, desconocida.status);
            Assert.Equal("Error general", desconocida.json.GetProperty("errorMessage").GetString());
        }
    }
}
