/*
 * Shared xUnit fixture that hosts both web services in memory and gives tests their HTTP clients,
 * a database context and helpers to build requests and test data. Enviar wraps every body in the
 * header envelope the services read, and Leer turns any reply into a JSON element. CrearPrimitiva
 * and CrearTemplate create items through the internal service. They then look up the catalogue
 * item row in a context taken from the operations host.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Primitiva.Model;
using Xunit;

namespace Primitiva.Tests
{
    // Both services, on their own Program and Startup, against the MariaDB that .ci/run starts.
    public class Servicios : IDisposable
    {
        public WebApplicationFactory<PrimitivaOperaciones.Program> Operaciones { get; } = new();
        public WebApplicationFactory<PrimitivaInterna.Program> Interna { get; } = new();
        public HttpClient ClienteOperaciones { get; }
        public HttpClient ClienteInterna { get; }

        public Servicios()
        {
            // Redirects are not followed, so a test sees the status the service actually returned.
            var opciones = new WebApplicationFactoryClientOptions { AllowAutoRedirect = false };
            ClienteOperaciones = Operaciones.CreateClient(opciones);
            ClienteInterna = Interna.CreateClient(opciones);
        }

        /// <summary>
        /// Each call opens a new scope, so every context starts with nothing tracked and reads what
        /// is in the database at that moment.
        /// </summary>
        public DBContext Db() => Operaciones.Services.CreateScope().ServiceProvider.GetRequiredService<DBContext>();

        /// <summary>
        /// For prefix op this gives op_ plus the first 10 hex digits of a new guid, 13 characters
        /// in all.
        /// </summary>
        public static string Unico(string prefijo) => prefijo + "_" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public static (HttpStatusCode status, JsonElement json, HttpResponseMessage respuesta) Enviar(
            HttpClient cliente, string ruta, string primitive, object body, string transactionId = null, int expirationMilliseconds = 60000)
        {
            var request = new
            {
                header = new { primitive, transactionId = transactionId ?? Guid.NewGuid().ToString(), expirationMilliseconds },
                body
            };
            var respuesta = cliente.PostAsJsonAsync(ruta, request).Result;
            return (respuesta.StatusCode, Leer(respuesta), respuesta);
        }

        public static JsonElement Leer(HttpResponseMessage respuesta)
        {
            var texto = respuesta.Content.ReadAsStringAsync().Result;
            // An empty body gives default, a JsonElement whose ValueKind is Undefined; Clone keeps
            // the element usable apart from the parsed document.
            return string.IsNullOrEmpty(texto) ? default : JsonDocument.Parse(texto).RootElement.Clone();
        }

        public JsonElement CrearOperacion(string nombre) =>
            Enviar(ClienteOperaciones, "api/Operacion", "DO_CREATE", new { nombre, tipoOperacion = "PRUEBA", orden = 1, activa = 1 }).json;

        // A primitive through PrimitivaInterna, with its catalogue item: {{...}} in url and body are INPUT, in the output OUTPUT.
        public (int id, int idItem) CrearPrimitiva(string nombre, string metodo, string url, string body = null, string output = null)
        {
            var json = Enviar(ClienteInterna, "api/Primitiva", "DO_CREATE", new
            {
                nombre, titulo = nombre, metodo, url, templateBodyJson = body, templateBodyJsonOutput = output, tiempoEsperaMilisegundos = 1000
            }).json;
            int id = json.GetProperty("id").GetInt32();
            using var db = Db();
            // Single throws unless exactly one catalogue item points at the new primitive.
            return (id, db.general_tiposnodos_items.Single(i => i.idPrimitiva == id).id);
        }

        public (int id, int idItem) CrearTemplate(string nombre, string template, string tipoTemplate = "PANTALLA")
        {
            var json = Enviar(ClienteInterna, "api/Template", "DO_CREATE", new { nombre, titulo = nombre, template, tipoTemplate }).json;
            int id = json.GetProperty("id").GetInt32();
            using var db = Db();
            // Unlike CrearPrimitiva, a missing catalogue item gives 0 instead of an exception.
            return (id, db.general_tiposnodos_items.Where(i => i.idTemplate == id).Select(i => i.id).FirstOrDefault());
        }

        public void Dispose()
        {
            Operaciones.Dispose();
            Interna.Dispose();
        }
    }

    /// <summary>
    /// Puts both test classes on one Servicios instance; xUnit does not run tests of the same
    /// collection in parallel.
    /// </summary>
    [CollectionDefinition("Servicios")]
    public class ServiciosCollection : ICollectionFixture<Servicios> { }
}
