/*
 * End-to-end tests of the flow endpoints, run over HTTP against a running service and its
 * database. They cover saving a flow of nodes and edges, loading it back, reading primitive and
 * template outputs, and listing the node-type catalogue. Each test creates its own operation,
 * primitive and template under fresh names from Unico. Flows are posted as anonymous objects built
 * by Nodo, Campo and Arista, and results are checked both in the JSON replies and directly in the
 * tables.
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
    /// <summary>
    /// Tests in the same xUnit collection share one Servicios fixture and do not run in parallel
    /// with each other.
    /// </summary>
    [Collection("Servicios")]
    public class FlujoTests
    {
        private readonly Servicios s;
        public FlujoTests(Servicios servicios) { s = servicios; }

        /// <summary>
        /// Only the status code is returned. The call blocks on .Result.
        /// </summary>
        private HttpStatusCode Guardar(int idOperacion, object flujo) =>
            s.ClienteOperaciones.PostAsJsonAsync("api/SaveFlow?idOperacion=" + idOperacion, flujo).Result.StatusCode;

        /// <summary>
        /// The status is asserted before parsing, so a failed load stops the test here rather than
        /// at a JSON property lookup.
        /// </summary>
        private JsonElement Cargar(int idOperacion)
        {
            var respuesta = s.ClienteOperaciones.GetAsync("api/GetFlow?idOperacion=" + idOperacion).Result;
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            return Leer(respuesta);
        }

        /// <summary>
        /// Builds a node in the shape the editor posts. The id is the guid, the position is fixed
        /// at (10, 20), nombre equals the guid, transitorio is 0 and script is "s". No colours are
        /// sent.
        /// </summary>
        private static object Nodo(string id, string type, int idTipo, string funcional, int? idPrimitiva, int? idTemplate, params object[] fields) =>
            new { id, type, position = new { x = 10, y = 20 }, data = new { idTipo, tipoNodoFuncional = funcional, nombre = id, idPrimitiva, idTemplate, transitorio = 0, script = "s", fields } };

        /// <summary>
        /// Builds a field. An id of 0 asks for a new parameter link, while an existing link id
        /// updates that link. A null formula sends a null value, so no transformer is created for
        /// it.
        /// </summary>
        private static object Campo(int id, int idParametro, string formula) =>
            new { id, idParametro, value = formula == null ? null : new { tipoTransformacion = "FORMULA", formula } };

        /// <summary>
        /// Builds an edge whose condition is a transformer carrying only a formula. A null
        /// condition sends none.
        /// </summary>
        private static object Arista(string id, string source, string target, string condicion) =>
            new { id, type = "EdgeButton", source, target, data = new { etiqueta = id, tipoConexion = "NORMAL", condicion = condicion == null ? null : new { formula = condicion } } };

        /// <summary>
        /// Creates one operation, one POST primitive and one template. The primitive's URL
        /// placeholder {{cuenta}} and body placeholder {{monto}} become two INPUT parameters, and
        /// {{saldo}} becomes an output. The template's {{titulo}} becomes its single parameter.
        /// </summary>
        private (int idOperacion, (int id, int idItem) primitiva, int[] entradas, (int id, int idItem) template, int entradaTemplate) Escenario()
        {
            int idOperacion = s.CrearOperacion(Unico("op")).GetProperty("id").GetInt32();
            var primitiva = s.CrearPrimitiva(Unico("prim"), "POST", "http://servicio/{{cuenta}}", "{\"monto\":\"{{monto}}\"}", "{\"r\":\"{{saldo}}\"}");
            var template = s.CrearTemplate(Unico("tpl"), "<p>{{titulo}}</p>");
            using var db = s.Db();
            // The INPUT ids are ordered by id, so entradas[0] and entradas[1] are the cuenta and
            // monto parameters. CargarFlujoYGuardarloIgualNoCambiaNada checks this when it reads
            // their names back.
            var entradas = db.general_primitivas_parametros.Where(p => p.idPrimitiva == primitiva.id && p.tipoParametro == "INPUT").OrderBy(p => p.id).Select(p => p.id).ToArray();
            // Single throws unless the template has exactly one parameter row.
            int entradaTemplate = db.general_templates_parametros.Single(p => p.idTemplate == template.id).id;
            return (idOperacion, primitiva, entradas, template, entradaTemplate);
        }

        [Fact]
        public void GuardarFlujoYLuegoActualizarlo()
        {
            var e = Escenario();
            // Guids are generated here, on the client side. Saves match nodes and edges by these
            // guids, so reusing them in the second save updates rather than duplicates.
            string a = Guid.NewGuid().ToString(), b = Guid.NewGuid().ToString(), c = Guid.NewGuid().ToString(), ab = Guid.NewGuid().ToString(), bc = Guid.NewGuid().ToString();
            // Three nodes and two edges. The start node is sent with idTipo 0. The primitive node
            // has two fields, one of them without a formula. The UI node has one field.
            Assert.Equal(HttpStatusCode.OK, Guardar(e.idOperacion, new[]
            {
                Nodo(a, "NodeStart", 0, null, null, null),
                Nodo(b, "NodeBasic", e.primitiva.idItem, "PRIMITIVA", e.primitiva.id, null, Campo(0, e.entradas[0], "1 + 1"), Campo(0, e.entradas[1], null)),
                Nodo(c, "NodeUI", e.template.idItem, "UI", null, e.template.id, Campo(0, e.entradaTemplate, "\"x\"")),
                Arista(ab, a, b, null), Arista(bc, b, c, "x > 1")
            }));

            using (var db = s.Db())
            {
                var nodos = db.operaciones_nodos.Where(n => n.idOperacion == e.idOperacion).ToList();
                Assert.Equal(3, nodos.Count);
                // The start node was sent with idTipo 0, yet its row holds the first NodeStart
                // catalogue item's id, so the save resolves the item from the node type.
                Assert.Equal(db.general_tiposnodos_items.First(i => i.tipoNodo == "NodeStart").id, nodos.Single(n => n.guid == a).idTipoNodoItem);
                int idB = nodos.Single(n => n.guid == b).id;
                // Both links exist, including the one sent without a formula.
                Assert.Equal(2, db.operaciones_nodos_primitivas_parametros.Count(l => l.idOperacionNodo == idB));
                int idC = nodos.Single(n => n.guid == c).id;
                Assert.Single(db.operaciones_nodos_templates_parametros.Where(l => l.idOperacionNodo == idC));
                // Only edge bc carried a condition, so exactly one connection has a transformer.
                Assert.Equal(new[] { "x > 1" }, db.operaciones_conexiones.Where(x => x.idOperacion == e.idOperacion && x.idTransformador != null)
                    .Select(x => db.operaciones_transformadores.Single(t => t.id == x.idTransformador).formula).ToArray());
                // Three transformers: "1 + 1", "\"x\"" and "x > 1". The null formula and the null
                // condition created none.
                Assert.Equal(3, db.operaciones_transformadores.Count(t => t.idOperacion == e.idOperacion));
            }

            // Right after the first save, the second one removes what it no longer holds.
            int enlace;
            // The link id for entradas[0] is captured so the second save can refer to the existing
            // link instead of sending 0.
            using (var db = s.Db())
            {
                int idB = db.operaciones_nodos.Single(n => n.guid == b).id;
                enlace = db.operaciones_nodos_primitivas_parametros.Single(l => l.idOperacionNodo == idB && l.idPrimitivaParametro == e.entradas[0]).id;
            }
            // The second save drops node c, edge bc and the second field of node b. It changes the
            // kept field's formula to "2 + 2" and gives edge ab the condition "listo".
            Assert.Equal(HttpStatusCode.OK, Guardar(e.idOperacion, new[]
            {
                Nodo(a, "NodeStart", 0, null, null, null),
                Nodo(b, "NodeBasic", e.primitiva.idItem, "PRIMITIVA", e.primitiva.id, null, Campo(enlace, e.entradas[0], "2 + 2")),
                Arista(ab, a, b, "listo")
            }));

            using (var db = s.Db())
            {
                // Both sides are sorted because the row order is not part of the contract.
                Assert.Equal(new[] { a, b }.OrderBy(g => g), db.operaciones_nodos.Where(n => n.idOperacion == e.idOperacion).Select(n => n.guid).ToList().OrderBy(g => g));
                int idB = db.operaciones_nodos.Single(n => n.guid == b).id;
                var enlaces = db.operaciones_nodos_primitivas_parametros.Where(l => l.idOperacionNodo == idB).ToList();
                // The single remaining link keeps its id, so the link was updated in place, not
                // deleted and re-inserted.
                Assert.Equal(enlace, Assert.Single(enlaces).id);
                Assert.Equal("2 + 2", db.operaciones_transformadores.Single(t => t.id == enlaces[0].idTransformador).formula);
                var conexion = Assert.Single(db.operaciones_conexiones.Where(x => x.idOperacion == e.idOperacion).ToList());
                Assert.Equal("listo", db.operaciones_transformadores.Single(t => t.id == conexion.idTransformador).formula);
                // Only "2 + 2" and "listo" remain for this operation, so transformers of removed
                // or changed items do not linger.
                Assert.Equal(2, db.operaciones_transformadores.Count(t => t.idOperacion == e.idOperacion));
            }

            // A save that fails partway leaves the flow as it was.
            Assert.Equal(HttpStatusCode.BadRequest, Guardar(e.idOperacion, new object[]
            {
                Nodo(Guid.NewGuid().ToString(), "NodeSticky", e.primitiva.idItem, null, null, null),
                new { id = Guid.NewGuid().ToString(), type = "NodeSticky", data = new { nombre = "sin posicion" } }
            }));
            // The second node has no position and the whole save returns 400. Even the first
            // NodeSticky, which was well formed, was not kept: a and b are still the only nodes.
            using (var db = s.Db())
                Assert.Equal(new[] { a, b }.OrderBy(g => g), db.operaciones_nodos.Where(n => n.idOperacion == e.idOperacion).Select(n => n.guid).ToList().OrderBy(g => g));
        }

        [Fact]
        public void CargarFlujoYGuardarloIgualNoCambiaNada()
        {
            var e = Escenario();
            // A fresh operation loads as an empty JSON array.
            Assert.Equal(0, Cargar(e.idOperacion).GetArrayLength());

            string a = Guid.NewGuid().ToString(), b = Guid.NewGuid().ToString(), c = Guid.NewGuid().ToString();
            // The status of this save is not asserted; the load that follows checks the result.
            Guardar(e.idOperacion, new[]
            {
                Nodo(a, "NodeStart", 0, null, null, null),
                Nodo(b, "NodeBasic", e.primitiva.idItem, "PRIMITIVA", e.primitiva.id, null, Campo(0, e.entradas[0], "1"), Campo(0, e.entradas[1], null)),
                Nodo(c, "NodeUI", e.template.idItem, "UI", null, e.template.id, Campo(0, e.entradaTemplate, "2")),
                Arista(Guid.NewGuid().ToString(), a, b, null), Arista(Guid.NewGuid().ToString(), b, c, "3")
            });

            var flujo = Cargar(e.idOperacion);
            // Five entries: three nodes and two edges in one array.
            Assert.Equal(5, flujo.GetArrayLength());
            var nodoB = flujo.EnumerateArray().Single(x => x.GetProperty("id").GetString() == b);
            Assert.Equal("NodeBasic", nodoB.GetProperty("type").GetString());
            Assert.Equal("PRIMITIVA", nodoB.GetProperty("data").GetProperty("tipoNodoFuncional").GetString());
            // Nodo sends no colour, so this background colour comes from the node type row behind
            // the primitive's catalogue item.
            Assert.Equal("#6A1B9A", nodoB.GetProperty("data").GetProperty("bgColor").GetString());
            // Fields are ordered by idParametro, which follows the parameters' creation order, so
            // cuenta comes first.
            var campos = nodoB.GetProperty("data").GetProperty("fields").EnumerateArray().OrderBy(f => f.GetProperty("idParametro").GetInt32()).ToList();
            Assert.Equal(new[] { "cuenta", "monto" }, campos.Select(f => f.GetProperty("nombre").GetString()));
            Assert.Equal("1", campos[0].GetProperty("value").GetProperty("formula").GetString());
            // The field saved with a null formula loads back with a null value, not an empty
            // object.
            Assert.Equal(JsonValueKind.Null, campos[1].GetProperty("value").ValueKind);
            // The edge from b is found by its source guid, since edges carry node guids, not row
            // ids.
            var arista = flujo.EnumerateArray().Single(x => x.GetProperty("type").GetString() == "EdgeButton" && x.GetProperty("source").GetString() == b);
            Assert.Equal(c, arista.GetProperty("target").GetString());
            Assert.Equal("3", arista.GetProperty("data").GetProperty("condicion").GetProperty("formula").GetString());

            // Snapshot of every row of this operation across nodes, primitive links, template
            // links, connections and transformers, including row ids. A save that deleted and
            // re-inserted identical data would still change this string.
            string Filas()
            {
                using var db = s.Db();
                var nodos = db.operaciones_nodos.Where(n => n.idOperacion == e.idOperacion).ToList();
                var ids = nodos.Select(n => n.id).ToList();
                return string.Join(";", nodos.OrderBy(n => n.id).Select(n => $"{n.id},{n.guid},{n.idTipoNodoItem},{n.posicionX},{n.nombre},{n.script}"))
                    + "|" + string.Join(";", db.operaciones_nodos_primitivas_parametros.Where(l => ids.Contains(l.idOperacionNodo)).OrderBy(l => l.id).Select(l => $"{l.id},{l.idPrimitivaParametro},{l.idTransformador}"))
                    + "|" + string.Join(";", db.operaciones_nodos_templates_parametros.Where(l => ids.Contains(l.idOperacionNodo)).OrderBy(l => l.id).Select(l => $"{l.id},{l.idTemplateParametro},{l.idTransformador}"))
                    + "|" + string.Join(";", db.operaciones_conexiones.Where(x => x.idOperacion == e.idOperacion).OrderBy(x => x.id).Select(x => $"{x.id},{x.guid},{x.idOperacionNodoOrigen},{x.idOperacionNodoDestino},{x.idTransformador}"))
                    + "|" + string.Join(";", db.operaciones_transformadores.Where(t => t.idOperacion == e.idOperacion).OrderBy(t => t.id).Select(t => $"{t.id},{t.formula}"));
            }
            string antes = Filas();
            // Posting the loaded JSON back unchanged must be accepted and leave all rows and ids
            // identical, so GetFlow's output is a valid SaveFlow input.
            Assert.Equal(HttpStatusCode.OK, Guardar(e.idOperacion, flujo));
            Assert.Equal(antes, Filas());
        }

        [Fact]
        public void SalidasDePrimitivaYDeTemplate()
        {
            // The body is "{}", so this primitive has no inputs and the single output {{saldo}}.
            var primitiva = s.CrearPrimitiva(Unico("prim"), "POST", "http://servicio", "{}", "{\"a\":\"{{saldo}}\"}");
            var template = s.CrearTemplate(Unico("tpl"), "<p>{{titulo}}</p><input name=\"correo\"/>");

            // GetOutputs takes either id with the other null, and wraps the list in "value".
            var dePrimitiva = Leer(s.ClienteOperaciones.PostAsJsonAsync("api/GetOutputs", new { idPrimitiva = primitiva.id, idTemplate = (int?)null }).Result).GetProperty("value");
            var salida = Assert.Single(dePrimitiva.EnumerateArray());
            Assert.Equal("saldo", salida.GetProperty("nombre").GetString());
            // The output placeholder is reported with data type TEXTO.
            Assert.Equal("TEXTO", salida.GetProperty("tipoDato").GetString());

            var deTemplate = Leer(s.ClienteOperaciones.PostAsJsonAsync("api/GetOutputs", new { idPrimitiva = (int?)null, idTemplate = template.id }).Result).GetProperty("value");
            // The template's only output is the name of its input element. The {{titulo}}
            // placeholder does not appear among its outputs.
            Assert.Equal("correo", Assert.Single(deTemplate.EnumerateArray()).GetProperty("nombre").GetString());
        }

        [Fact]
        public void CatalogoDeTiposDeNodos()
        {
            // A GET primitive with a null body, so its fields come only from the URL placeholders
            // cuenta and moneda.
            var primitiva = s.CrearPrimitiva(Unico("prim"), "GET", "http://servicio/{{cuenta}}?m={{moneda}}", null, "{\"a\":\"{{saldo}}\"}");
            // A template of type CAMPO, which gets no catalogue item: its idItem is checked to be
            // 0 below.
            var hija = s.CrearTemplate(Unico("tpl"), "<p>{{calle}}</p>", "CAMPO");
            var padre = s.CrearTemplate(Unico("tpl"), "<p>{{nombre}}</p>");
            using (var db = s.Db())
            {
                // The data type whose tipoPrimitivo is TEMPLATE is used for parameters that point
                // to another template.
                int tipoTemplate = db.general_tiposdatos.First(t => t.tipoPrimitivo == "TEMPLATE").id;
                // The parent's "direccion" parameter links the child template through
                // idTemplateRelacionado.
                db.general_templates_parametros.Add(new Model.TemplateParametro { idTemplate = padre.id, nombre = "direccion", descripcion = "", idTipoDato = tipoTemplate, tipoParametro = "INPUT", idTemplateRelacionado = hija.id });
                // The child refers back to its parent: the walk stops there.
                db.general_templates_parametros.Add(new Model.TemplateParametro { idTemplate = hija.id, nombre = "titular", descripcion = "", idTipoDato = tipoTemplate, tipoParametro = "INPUT", idTemplateRelacionado = padre.id });
                db.SaveChanges();
            }

            var respuesta = s.ClienteOperaciones.GetAsync("api/TiposNodosFull").Result;
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            var items = Leer(respuesta).GetProperty("value").EnumerateArray().SelectMany(t => t.GetProperty("tipos").EnumerateArray()).ToList();
            // No catalogue item with the NodeStart type is listed. The check first tests for a
            // string, since tipoNodo may be null.
            Assert.DoesNotContain(items, i => i.GetProperty("tipoNodo").ValueKind == JsonValueKind.String && i.GetProperty("tipoNodo").GetString() == "NodeStart");
            // Returns the sorted field names of one catalogue item; Single fails unless exactly
            // one item has that id.
            string[] Campos(int idItem) => items.Single(i => i.GetProperty("id").GetInt32() == idItem).GetProperty("fields").EnumerateArray().Select(f => f.GetProperty("nombre").GetString()).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "cuenta", "moneda" }, Campos(primitiva.idItem));
            // The parent lists its own {{nombre}} and the child's {{calle}}, but neither the
            // linking "direccion" parameter nor anything reached through the child's "titular"
            // link back to the parent.
            Assert.Equal(new[] { "calle", "nombre" }, Campos(padre.idItem));
            Assert.Equal(0, hija.idItem);
        }
    }
}
