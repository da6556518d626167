/*
 * Parses a JSON message with "header" and "body" properties and runs the IPrimitiva class named by
 * header.primitive from the Primitiva.BusinessLogicOperacion namespace, giving it the raw body
 * text. A cache entry keyed by transactionId and primitive is claimed for 60 seconds first, and
 * the primitive runs only when that claim succeeds. Any other path returns the ErrorResult with
 * code OPERACIONES-00.
 */
using Primitiva.Cache;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using System;
using System.Text.Json;

namespace Primitiva.BusinessLogic
{
    public class PrimitivaAction : IPrimitivaAction
    {
        ICache _cache;
        public object EjecutarPrimitiva(DBContext dbContext, ICache cache, string message)
        {
            _cache = cache;
            var errorResult = new ErrorResult() { ErrorCode = "OPERACIONES-00", ErrorMessage = "Error general" };
            object result = errorResult;
            // Null for blank or non-JSON text; using disposes the document when the method
            // returns.
            using var jsondata = ToJsonDocument(message);
            if (jsondata != null)
            {
                var root = jsondata.RootElement;
                string sheader = null;
                string sbody = null;
                ModelPrimitiva.Header header = null;

                // A missing property, or a root that is an array, makes GetProperty throw; the
                // empty catch leaves sheader null, so the general error is returned.
                try
                {
                    sheader = root.GetProperty("header").ToString();
                    sbody = root.GetProperty("body").ToString();

                }
                catch (Exception e)
                {
                }

                if (!string.IsNullOrEmpty(sheader))
                {
                    object resp = null;
                    header = JsonSerializer.Deserialize<ModelPrimitiva.Header>(sheader);
                    if (_cache.TryAdd(header.transactionId + '_' + header.primitive, true, TimeSpan.FromSeconds(60)))
                    {
                        try
                        {
                            // An unknown primitive name gives a null type, so CreateInstance
                            // throws and the catch returns the general error; nonPublic true also
                            // allows a non-public parameterless constructor.
                            Type type = Type.GetType("Primitiva.BusinessLogicOperacion." + header.primitive);
                            var primitiva = (ModelPrimitiva.IPrimitiva)Activator.CreateInstance(type, true);
                            resp = primitiva.Execute(dbContext, _cache, header, sbody);
                        }
                        catch (Exception e)
                        {
                            // Every throwing step comes before resp is assigned, so resp is always
                            // null here and becomes the general error.
                            resp ??= errorResult;
                        }
                        result = resp;
                    }
                }
            }
            return result;
        }
        private JsonDocument ToJsonDocument(string jsonData)
        {
            if (string.IsNullOrWhiteSpace(jsonData)) return null;

            jsonData = jsonData.Trim();
            if ((jsonData.StartsWith("{") && jsonData.EndsWith("}")) || //For object
                (jsonData.StartsWith("[") && jsonData.EndsWith("]"))) //For array
            {
                try
                {
                    return JsonDocument.Parse(jsonData);
                }
                catch (JsonException jex)
                {
                    //Exception in parsing json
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
