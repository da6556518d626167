/*
 * Dispatches one message to a primitive. The message must be a JSON object with header and body,
 * and the header names the primitive and a transactionId. That pair is registered in the cache, so
 * the same pair runs only once within 60 seconds. The primitive class is found by name in this
 * namespace, created by reflection and handed the raw body text, and a DO_UPDATE result is turned
 * into a URL. A message that fails any of these steps yields the general ErrorResult
 * "PRIMITIVA-00".
 */
using System;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Primitiva.ModelPrimitiva;
using Primitiva.Cache;
using Primitiva.Model;

namespace Primitiva.BusinessLogicTemplate
{
    public class PrimitivaAction : IPrimitivaAction
    {
        /// <summary>
        /// Reassigned from the cache argument on every call.
        /// </summary>
        private ICache _cache;
        public object EjecutarPrimitiva(Model.DBContext dbContext, ICache cache, IConfiguration configuration, string message)
        {

            _cache = cache;

            var errorResult = new ErrorResult() { ErrorCode = "PRIMITIVA-00", ErrorMessage = "Error general" };
            object result = errorResult;

            // Disposed when the method ends. It is null when the message is blank or not parseable
            // JSON, and then the general error is returned.
            using var jsonNodeData = ToJsonDocument(message);

            if (jsonNodeData != null)
            {
                var root = jsonNodeData.RootElement;

                string headerString = null;
                string bodyString = null;
                Header headerObject = null;

                try
                {
                    // A missing header or body property throws and leaves the remaining strings
                    // null, and a root that is an array also throws here. ToString on an object
                    // element returns its JSON text, which the primitive deserializes again.
                    headerString = root.GetProperty("header").ToString();
                    bodyString = root.GetProperty("body").ToString();
                }
                catch (Exception)
                {
                    //no hago nada, el error esta en el result
                }

                if (!string.IsNullOrEmpty(headerString))
                {
                    object resp = null;

                    // Parsed before the cache check because transactionId and primitive form the
                    // key, e.g. "abc123_DO_CREATE". That key stays in the cache even if the
                    // primitive then fails, so a repeat within 60 seconds returns the general
                    // error without running anything.
                    headerObject = System.Text.Json.JsonSerializer.Deserialize<ModelPrimitiva.Header>(headerString);

                    //valida que la transaccion no haya sido realizada antes
                    if (_cache.TryAdd(headerObject.transactionId + "_" + headerObject.primitive, true, TimeSpan.FromSeconds(60)))
                    {

                        //valida si la primitiva existe
                        try
                        {
                            // Type.GetType returns null for an unknown name, CreateInstance then
                            // throws, and the catch below turns that into the general error. The
                            // second argument permits a non-public parameterless constructor.
                            Type t = Type.GetType("Primitiva.BusinessLogicTemplate." + headerObject.primitive);
                            IPrimitiva customAction = (IPrimitiva)Activator.CreateInstance(t, true);
                            // When the body property was missing, bodyString is null;
                            // deserializing it throws inside the primitive, which returns its own
                            // ErrorResult.
                            resp = customAction.Execute(dbContext, _cache, headerObject, bodyString);

                            // If DO_UPDATE returned its ErrorResult, the cast throws. Since resp
                            // already holds that error, the catch keeps it, so the primitive's own
                            // message reaches the caller.
                            if (headerObject.primitive.Equals("DO_UPDATE"))
                            {
                                int idTemplate = ((Template)resp).id;
                                // The URL is the configured host value followed by
                                // templates/{id}/full; for id 42 it ends in templates/42/full.
                                resp = $"{configuration["KrakenD:Host"]}templates/{idTemplate}/full";
                            }
                        }
                        catch (Exception)
                        {
                            resp ??= errorResult;
                        }

                        result = resp;
                    }
                }
            }

            return result;

        }
        /// <summary>
        /// Returns null for blank text, for text that does not start and end with matching braces
        /// or brackets, and for text the parser rejects. Only JsonException is caught here.
        /// </summary>
        private JsonDocument ToJsonDocument(string jsonData)
        {
            if (string.IsNullOrWhiteSpace(jsonData))
            {
                return null;
            }

            jsonData = jsonData.Trim();

            // Verifica si parece ser un JSON válido
            if ((jsonData.StartsWith("{") && jsonData.EndsWith("}")) ||
                (jsonData.StartsWith("[") && jsonData.EndsWith("]")))
            {
                try
                {
                    return JsonDocument.Parse(jsonData);
                }
                catch (JsonException)
                {
                    return null;
                }
            }

            return null;
        }

    }
}
