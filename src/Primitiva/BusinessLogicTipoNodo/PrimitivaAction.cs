/*
 * Dispatches an incoming message to a node-type primitive. The raw string must be a JSON object
 * with header and body members. The header is deserialized, and the pair transactionId_primitive
 * is claimed in the cache for 60 seconds so a repeated message is not executed twice. The class is
 * then resolved by reflection, from its namespace plus header.primitive, and its Execute receives
 * the body text. The caller gets the primitive's result, or the general TIPONODO-00 ErrorResult
 * for unparsable messages, missing headers, duplicates and failures.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Text.Json;
using ModeloAlma = Primitiva.Model;
using ModelPrimitiva = Primitiva.ModelPrimitiva;
using Primitiva.BusinessLogicTipoNodo;


namespace Primitiva.BusinessLogicTipoNodo
{
    public class PrimitivaAction : IPrimitivaAction
    {
        private ICache _cache;

        public object EjecutarPrimitiva(DBContext dbContext, ICache  cache, string message)
        {
            // The cache is stored per call and then passed on to the primitive.
            _cache = cache;
            ErrorResult errorResult = new ErrorResult()
            {
                ErrorCode = "TIPONODO-00",
                ErrorMessage = "Error general"
            };
            object result = errorResult;

            
            using JsonDocument json = ToJsonDocument(message);

            if (json != null)
            {
                // Valido que el mensaje traiga un header.
                JsonElement root = json.RootElement;
                // If header is missing, GetProperty throws and is swallowed, leaving headerjson
                // null. If only body is missing, bodyjson stays null; the primitive's own
                // deserialize then fails inside its try, and it returns its ErrorResult.
                string headerjson = null;
                string bodyjson = null;
                Header header = null;
                try
                {
                    // ToString on an object-valued JsonElement yields its raw JSON text, which is
                    // deserialized again below.
                    headerjson = root.GetProperty("header").ToString();
                    bodyjson = root.GetProperty("body").ToString();
                }
                catch (Exception)
                {
                }

                if (!string.IsNullOrEmpty(headerjson))
                {
                    object resultaux = null;
                    header = JsonSerializer.Deserialize<Header>(headerjson);
                    // With transactionId "abc" and primitive "DO_CREATE", the key is
                    // "abc_DO_CREATE". A second message with that key within 60 seconds fails
                    // TryAdd and gets the general ErrorResult without running the primitive.
                    if (_cache.TryAdd(header.transactionId + "_" + header.primitive, true, TimeSpan.FromSeconds(60)))
                    {
                        try
                        {
                            // Without an assembly-qualified name, Type.GetType searches only this
                            // assembly and the core library. An unknown primitive name returns
                            // null, and CreateInstance then throws into the catch below.
                            Type type = Type.GetType("Primitiva.BusinessLogicTipoNodo." + header.primitive);
                            ModelPrimitiva.IPrimitiva primitiva  = (ModelPrimitiva.IPrimitiva)Activator.CreateInstance(type, true);
                            resultaux = primitiva.Execute(dbContext, _cache, header, bodyjson);
                        }
                        catch (Exception)
                        {
                            // resultaux is still null when the lookup or instantiation threw, so
                            // the general error is used.
                            resultaux ??= errorResult;
                        }

                        result = resultaux;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for blank text, for text not wrapped in braces or brackets, and for text
        /// that fails to parse. An array root parses here, but GetProperty then throws and leaves
        /// headerjson null.
        /// </summary>
        private JsonDocument ToJsonDocument(string jsonData)
        {
            if (string.IsNullOrWhiteSpace(jsonData)) 
                return null;

            jsonData = jsonData.Trim();
            if ((jsonData.StartsWith("{") && jsonData.EndsWith("}")) || // Starts with "{" and ends with "}" 
                (jsonData.StartsWith("[") && jsonData.EndsWith("]")))    // OR Starts with "[" and ends with "]"
            {
                try
                {
                    return JsonDocument.Parse(jsonData);
                }
                catch (JsonException)
                {
                    // Exception in parsing json
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
