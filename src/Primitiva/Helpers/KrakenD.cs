/*
 * Builds HTTP requests against the base address configured as KrakenD:Host and sends them through
 * one shared socket handler. Senders return the response body as text, synchronously or
 * asynchronously, and one variant copies a failed status onto an MVC controller's response. Nested
 * types model the header/body envelope and the key/value payloads, serialized with
 * Newtonsoft.Json.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Primitiva;
using Primitiva.Helpers;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Primitiva.Helpers
{

    public static class KrakenD
    {
        /// <summary>
        /// Every HttpClient below is created with disposeHandler false, so disposing a client
        /// leaves this shared handler open for later calls.
        /// </summary>
        private static readonly SocketsHttpHandler handler = new SocketsHttpHandler();

        private static string Host
        {
            get
            {
                return PrimitivaOperaciones.Startup.Configuration["KrakenD:Host"];
            }
        }

        public static HttpRequestMessage NewRequest(HttpMethod method, string url)
        {

            Uri uri = new Uri(KrakenD.Host + url);
            // UriHelper.Encode renders the absolute URI as an encoded string, which becomes the
            // request target.
            string uriCodificada = UriHelper.Encode(uri);
            HttpRequestMessage requestMessage = new HttpRequestMessage(method, uriCodificada);
            return requestMessage;
        }

        public static HttpRequestMessage NewRequest(string url)
        {

            return NewRequest(HttpMethod.Get, url);
        }

        public static HttpRequestMessage NewRequest(HttpMethod method, string url, string content)
        {
            HttpRequestMessage requestMessage = NewRequest(method, url);
            // Attaches the given text as a UTF-8 body with content type application/json.
            requestMessage.Content = new StringContent(content, Encoding.UTF8, "application/json");
            return requestMessage;
        }

        /// <summary>
        /// The timeout is in milliseconds. HttpClient's Timeout setter rejects zero or negative
        /// values, unlike SendSync, which skips the assignment for them.
        /// </summary>
        public static async Task<string> Send(HttpRequestMessage requestMessage, int timeout)
        {
            using HttpClient httpClient = new HttpClient(handler, false);
            httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);
            using var response = await httpClient.SendAsync(requestMessage);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Blocks the calling thread until the response headers arrive, then returns the
        /// still-pending task that reads the body. A timeout of 0 or less keeps HttpClient's
        /// default of 100 seconds.
        /// </summary>
        public static Task<string> SendSync(HttpRequestMessage requestMessage, int timeout)
        {
            HttpClient client = new HttpClient(handler, false);
            if (timeout > 0)
            {
                client.Timeout = new TimeSpan(0, 0, 0, 0, timeout);
            }
            // Running SendAsync through Task.Run before waiting keeps the send off the caller's
            // synchronization context.
            Task<HttpResponseMessage> response = Task.Run(() => client.SendAsync(requestMessage));
            response.Wait();
            return response.Result.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Uses a fixed 30-second timeout and always returns the body text, whether or not the
        /// status was a success.
        /// </summary>
        public static async Task<string> Send(HttpRequestMessage requestMessage, ControllerBase controller)
        {
            using HttpClient httpClient = new HttpClient(handler, false);
            httpClient.Timeout = new TimeSpan(0, 0, 30);
            using var response = await httpClient.SendAsync(requestMessage);

            if (!response.IsSuccessStatusCode)
            {
                var status = Convert.ToInt32(response.StatusCode);
                controller.StatusCode(status);
                // Writing the status straight onto the HTTP response makes, for example, a
                // downstream 404 become the controller action's status.
                controller.HttpContext.Response.StatusCode = status;
            }
            
                
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Extension form that lets a controller call this.SendKrakenD(request) and get status
        /// propagation.
        /// </summary>
        public static Task<string> SendKrakenD(this ControllerBase controller, HttpRequestMessage requestMessage)
        {
            return KrakenD.Send(requestMessage, controller);
        }



        /// <summary>
        /// Contract for payloads that serialize themselves to a JSON string.
        /// </summary>
        public interface IRequest
        {

            string ToJson();
        }

        /// <summary>
        /// Serializes to a flat object with value and key properties, using the property names
        /// exactly as written.
        /// </summary>
        public class KeyRequest : KrakenD.IRequest
        {
            public string value { get; set; }
            public string key { get; set; }

            public KeyRequest()
            {

            }

            public KeyRequest(string value)
            {
                this.value = value;
            }

            public KeyRequest(string key, string value)
            {
                this.key = key;
                this.value = value;
            }

            public string ToJson()
            {
                return JsonConvert.SerializeObject(this);
            }

        }

        /// <summary>
        /// Header/body envelope matching the header and body members that PrimitivaAction reads
        /// from incoming messages.
        /// </summary>
        public class Request : KrakenD.IRequest
        {
            //header
            public KrakenD.Header header { get; set; }

            //body
            public JObject body { get; set; }

            public Request()
            {

            }

            public Request(string primitive, KrakenD.Body data)
            {
                this.header = new KrakenD.Header(primitive);
                // data.body is expected to hold JSON object text, which is parsed into the body
                // JObject.
                body = JsonConvert.DeserializeObject<JObject>(data.body);
            }

            public Request(KrakenD.Header header, KrakenD.Body data)
            {
                this.header = header;
                // A null body becomes an empty JObject, so the serialized request always carries a
                // body object.
                if (data.body != null)
                {
                    body = JsonConvert.DeserializeObject<JObject>(data.body);
                }
                else
                {
                    body = new JObject();
                }
            }

            public string ToJson()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        /// <summary>
        /// Envelope whose body is a public field; Newtonsoft serializes fields too, so it appears
        /// as null unless assigned.
        /// </summary>
        public class RequestUndo : KrakenD.IRequest
        {
            //header
            public KrakenD.Header header { get; set; }

            //body
            public Object body;

            public RequestUndo()
            {

            }

            public RequestUndo(KrakenD.Header header)
            {
                this.header = header;
            }

            public string ToJson()
            {
                return JsonConvert.SerializeObject(this);
            }


        }


        /// <summary>
        /// transactionId and primitive use the names PrimitivaAction combines into its
        /// duplicate-detection key.
        /// </summary>
        public class Header
        {
            public string primitive { get; set; }

            //header
            public int expirationMilliseconds { get; set; }

            //header
            public string transactionId { get; set; }

            public Header(string primitive)
            {
                this.expirationMilliseconds = 0;
                // Each Header built this way gets a new GUID, so two requests for the same
                // primitive never share a transaction key.
                this.transactionId = Guid.NewGuid().ToString();
                this.primitive = primitive;
            }

            public Header(string primitive, int expirationMilliseconds, string transactionId)
            {
                this.expirationMilliseconds = expirationMilliseconds;
                this.transactionId = transactionId;
                this.primitive = primitive;
            }
        }

        /// <summary>
        /// Holds raw JSON text that the Request constructors parse into a JObject.
        /// </summary>
        public class Body
        {
            public string body { get; set; }

            public Body()
            {

            }


        }


    }
}
