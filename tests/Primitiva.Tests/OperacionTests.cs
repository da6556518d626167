/*
 * Exercises the DO and UNDO primitives of api/Operacion for operations, their parameters and their
 * monitors. After each step the tests read the database through the fixture to see what really
 * changed. Each DO gets its own transaction id, and the matching UNDO is sent with that same id in
 * reverse order, so every step can be reverted separately. Deletes are expected to be soft on
 * operations, parameters and monitors: fechaEliminacion is set, then cleared by the undo. An
 * undone create or add removes the row outright. The last test covers error replies: an unknown
 * id, a reused transaction id, an unknown primitive and an undo after expiration.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading;
using Xunit;
using static Primitiva.Tests.Servicios;

namespace Primitiva.Tests
{
    [Collection("Servicios")]
    public class OperacionTests
    {
        private readonly Servicios s;
        public OperacionTests(Servicios servicios) { s = servicios; }

        /// <summary>
        /// Drops the raw response from Enviar; with tx left null Enviar makes a fresh transaction
        /// id that the test never sees, so that call cannot be targeted by an UNDO later.
        /// </summary>
        private (HttpStatusCode status, System.Text.Json.JsonElement json) Operacion(string primitive, object body, string tx = null, int exp = 60000)
        {
            var r = Enviar(s.ClienteOperaciones, "api/Operacion", primitive, body, tx, exp);
            return (r.status, r.json);
        }

        [Fact]
        public void CrearModificarYDeshacer()
        {
            // One transaction id per DO, because each UNDO is matched by that id alone and sends
            // an empty body.
            string nombre = Unico("op"), txCreate = Guid.NewGuid().ToString(), txUpdate = Guid.NewGuid().ToString();
            var creada = Operacion("DO_CREATE", new { nombre, orden = 1, activa = 1 }, txCreate);
            Assert.Equal(HttpStatusCode.OK, creada.status);
            int id = creada.json.GetProperty("id").GetInt32();
            string guid = creada.json.GetProperty("guid").GetString();

            // The guid returned by DO_CREATE is sent back along with the id.
            var modificada = Operacion("DO_UPDATE", new { id, guid, nombre = nombre + "_b", orden = 2, activa = 0 }, txUpdate);
            Assert.Equal(HttpStatusCode.OK, modificada.status);
            using (var db = s.Db()) Assert.Equal(nombre + "_b", db.operaciones.Single(o => o.id == id).nombre);

            // The update is undone first, which restores the original name; undoing the create
            // after that deletes the row.
            Assert.Equal(HttpStatusCode.OK, Operacion("UNDO_UPDATE", new { }, txUpdate).status);
            using (var db = s.Db()) Assert.Equal(nombre, db.operaciones.Single(o => o.id == id).nombre);

            Assert.Equal(HttpStatusCode.OK, Operacion("UNDO_CREATE", new { }, txCreate).status);
            using (var db = s.Db()) Assert.False(db.operaciones.Any(o => o.id == id));
        }

        [Fact]
        public void BorrarLimpiaSuFlujoYDeshacer()
        {
            int idOperacion = s.CrearOperacion(Unico("op")).GetProperty("id").GetInt32();
            var primitiva = s.CrearPrimitiva(Unico("prim"), "GET", "http://servicio/{{cuenta}}");
            int idParametro;
            // The primitive's url has a single placeholder, so it has exactly one parameter and
            // Single finds it.
            using (var db = s.Db()) idParametro = db.general_primitivas_parametros.Single(p => p.idPrimitiva == primitiva.id).id;
            Operacion("DO_ADD_PARAMETROS", new { idOperacion, nombre = "limite", idTipoDato = 1, valor = "10" });
            string inicio = Guid.NewGuid().ToString(), nodo = Guid.NewGuid().ToString();
            var flujo = new object[]
            {
                new { id = inicio, type = "NodeStart", position = new { x = 0, y = 0 }, data = new { nombre = "inicio" } },
                new { id = nodo, type = "NodeBasic", position = new { x = 1, y = 1 }, data = new { idTipo = primitiva.idItem, tipoNodoFuncional = "PRIMITIVA", nombre = "n", idPrimitiva = primitiva.id,
                    fields = new[] { new { id = 0, idParametro, value = new { tipoTransformacion = "FORMULA", formula = "1" } } } } },
                new { id = Guid.NewGuid().ToString(), type = "EdgeButton", source = inicio, target = nodo, data = new { etiqueta = "e", tipoConexion = "NORMAL", condicion = new { formula = "true" } } }
            };
            Assert.Equal(HttpStatusCode.OK, s.ClienteOperaciones.PostAsJsonAsync("api/SaveFlow?idOperacion=" + idOperacion, flujo).Result.StatusCode);

            string tx = Guid.NewGuid().ToString();
            // Delete is expected to mark the operation and its parameters with fechaEliminacion.
            // It removes the flow's nodes, edges, transformers and node-parameter links entirely.
            Assert.Equal(HttpStatusCode.OK, Operacion("DO_DELETE", new { id = idOperacion }, tx).status);
            using (var db = s.Db())
            {
                Assert.NotNull(db.operaciones.Single(o => o.id == idOperacion).fechaEliminacion);
                Assert.All(db.operaciones_parametros.Where(p => p.idOperacion == idOperacion).ToList(), p => Assert.NotNull(p.fechaEliminacion));
                Assert.False(db.operaciones_nodos.Any(n => n.idOperacion == idOperacion));
                Assert.False(db.operaciones_conexiones.Any(c => c.idOperacion == idOperacion));
                Assert.False(db.operaciones_transformadores.Any(t => t.idOperacion == idOperacion));
                // The links are looked up by the primitive parameter id, since the node rows they
                // belonged to are already gone.
                Assert.False(db.operaciones_nodos_primitivas_parametros.Any(l => l.idPrimitivaParametro == idParametro));
            }

            // Only the operation's fechaEliminacion is checked after the undo; the removed flow
            // rows are not checked again.
            Assert.Equal(HttpStatusCode.OK, Operacion("UNDO_DELETE", new { }, tx).status);
            using (var db = s.Db()) Assert.Null(db.operaciones.Single(o => o.id == idOperacion).fechaEliminacion);
        }

        [Fact]
        public void ParametrosConDeshacer()
        {
            int idOperacion = s.CrearOperacion(Unico("op")).GetProperty("id").GetInt32();
            string txAdd = Guid.NewGuid().ToString(), txUpdate = Guid.NewGuid().ToString(), txDelete = Guid.NewGuid().ToString();
            var agregado = Operacion("DO_ADD_PARAMETROS", new { idOperacion, nombre = "tasa", idTipoDato = 1, valor = "1" }, txAdd);
            Assert.Equal(HttpStatusCode.OK, agregado.status);
            int id = agregado.json.GetProperty("id").GetInt32();

            // valor goes from "1" to "2", and the undo must bring back "1".
            Assert.Equal(HttpStatusCode.OK, Operacion("DO_UPDATE_PARAMETROS", new { id, idOperacion, nombre = "tasa", idTipoDato = 1, valor = "2" }, txUpdate).status);
            using (var db = s.Db()) Assert.Equal("2", db.operaciones_parametros.Single(p => p.id == id).valor);
            Assert.Equal(HttpStatusCode.OK, Operacion("UNDO_UPDATE_PARAMETROS", new { }, txUpdate).status);
            using (var db = s.Db()) Assert.Equal("1", db.operaciones_parametros.Single(p => p.id == id).valor);

            // Parameter delete is soft: the row stays with fechaEliminacion set until the undo
            // clears it.
            Assert.Equal(HttpStatusCode.OK, Operacion("DO_DELETE_PARAMETROS", new { id }, txDelete).status);
            using (var db = s.Db()) Assert.NotNull(db.operaciones_parametros.Single(p => p.id == id).fechaEliminacion);
            Assert.Equal(HttpStatusCode.OK, Operacion("UNDO_DELETE_PARAMETROS", new { }, txDelete).status);
            using (var db = s.Db()) Assert.Null(db.operaciones_parametros.Single(p => p.id == id).fechaEliminacion);

            // Undoing the add comes last, after the update and delete have been undone, and
            // removes the row itself.
            Assert.Equal(HttpStatusCode.OK, Operacion("UNDO_ADD_PARAMETROS", new { }, txAdd).status);
            using (var db = s.Db()) Assert.False(db.operaciones_parametros.Any(p => p.id == id));
        }

        [Fact]
        public void MonitoresConFrecuenciaMinimaYDeshacer()
        {
            int idOperacion = s.CrearOperacion(Unico("op")).GetProperty("id").GetInt32();
            string txAdd = Guid.NewGuid().ToString(), txUpdate = Guid.NewGuid().ToString(), txDelete = Guid.NewGuid().ToString();
            // A requested frequency of 10 ms is expected to be stored as 1000, the minimum this
            // test checks the service enforces.
            var agregado = Operacion("DO_ADD_MONITORES", new { idOperacion, monitor = "m", idPrimitiva = 1, frecuenciaMilisegundos = 10 }, txAdd);
            int id = agregado.json.GetProperty("id").GetInt32();
            using (var db = s.Db()) Assert.Equal(1000, db.operaciones_monitores.Single(m => m.id == id).frecuenciaMilisegundos);

            // 5000 ms is above that minimum, so it is expected unchanged.
            Assert.Equal(HttpStatusCode.OK, Operacion("DO_UPDATE_MONITORES", new { id, idOperacion, monitor = "m2", idPrimitiva = 1, frecuenciaMilisegundos = 5000 }, txUpdate).status);
            using (var db = s.Db()) Assert.Equal(5000, db.operaciones_monitores.Single(m => m.id == id).frecuenciaMilisegundos);
            Assert.Equal(HttpStatusCode.OK, Operacion("UNDO_UPDATE_MONITORES", new { }, txUpdate).status);
            // The undo restores the monitor name "m" that the add set.
            using (var db = s.Db()) Assert.Equal("m", db.operaciones_monitores.Single(m => m.id == id).monitor);

            Assert.Equal(HttpStatusCode.OK, Operacion("DO_DELETE_MONITORES", new { id }, txDelete).status);
            using (var db = s.Db()) Assert.NotNull(db.operaciones_monitores.Single(m => m.id == id).fechaEliminacion);
            Assert.Equal(HttpStatusCode.OK, Operacion("UNDO_DELETE_MONITORES", new { }, txDelete).status);
            using (var db = s.Db()) Assert.Null(db.operaciones_monitores.Single(m => m.id == id).fechaEliminacion);

            Assert.Equal(HttpStatusCode.OK, Operacion("UNDO_ADD_MONITORES", new { }, txAdd).status);
            using (var db = s.Db()) Assert.False(db.operaciones_monitores.Any(m => m.id == id));
        }

        [Fact]
        public void ErroresDeLasPrimitivas()
        {
            // No operation is expected at int.MaxValue, so the update fails and errorCode names
            // the primitive that failed.
            var inexistente = Operacion("DO_UPDATE", new { id = int.MaxValue, guid = "x", nombre = "x" });
            Assert.Equal(HttpStatusCode.BadRequest, inexistente.status);
            Assert.Equal("DO_UPDATE", inexistente.json.GetProperty("errorCode").GetString());

            string tx = Guid.NewGuid().ToString();
            // The expiration is 300 ms, so the 800 ms sleep below outlasts the saved copy of this
            // DO.
            Assert.Equal(HttpStatusCode.OK, Operacion("DO_CREATE", new { nombre = Unico("op") }, tx, 300).status);
            // Reusing the transaction id of an earlier DO is rejected even with a different name,
            // and the reply carries only the generic message.
            var repetida = Operacion("DO_CREATE", new { nombre = Unico("op") }, tx);
            Assert.Equal(HttpStatusCode.BadRequest, repetida.status);
            Assert.Equal("Error general", repetida.json.GetProperty("errorMessage").GetString());
            var desconocida = Operacion("DO_NADA", new { });
            Assert.Equal(HttpStatusCode.BadRequest, desconocida.status);
            Assert.Equal("Error general", desconocida.json.GetProperty("errorMessage").GetString());

            // The DO's copy lives only expirationMilliseconds: later, the UNDO finds nothing to undo.
            Thread.Sleep(800);
            var tarde = Operacion("UNDO_CREATE", new { }, tx);
            Assert.Equal(HttpStatusCode.BadRequest, tarde.status);
            // The expired undo reports its own primitive as errorCode.
            Assert.Equal("UNDO_CREATE", tarde.json.GetProperty("errorCode").GetString());
        }
    }
}
