/*
 * Holds the request model, whose Header and Body are parsed JSON documents, and a helper that
 * pulls names out of text with a regex. The helper strips either name="..." wrappers or {{...}}
 * braces from each match, choosing which by the pattern itself.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Linq;

namespace Primitiva.ModelPrimitiva
{
    public class BodyModel
    {
        public JsonDocument Header { get; set; }
        public JsonDocument Body { get; set; }
    }

    public static class GetParameters
    {
        /// <summary>
        /// Returns an empty list for null or empty content. Otherwise it returns every match in
        /// order, duplicates included, with its markers removed.
        /// </summary>
        public static List<string> Get(string content, string pattern)
        {
            if(String.IsNullOrEmpty(content))
            {
                return new List<string>();
            }

            MatchCollection mc = Regex.Matches(content, pattern);
            List<string> regexList = mc.Cast<Match>().Select(match => match.Value).ToList();
            List<string> list = new List<string>();
            // The branch depends on whether the pattern text contains "name" anywhere, not on what
            // matched. For example, the match name="id" gives id, and the match {{cliente}} gives
            // cliente.
            if (pattern.IndexOf("name") != -1)
            {
                foreach (string item in regexList)
                {
                    // This removes every double quote in the match, not only the closing one.
                    list.Add(item.Replace("name=\"", "").Replace("\"", ""));
                }
            }
            else
            {
                foreach (string item in regexList)
                {
                    list.Add(item.Replace("{{", "").Replace("}}", ""));
                }
            }
            return list;
        }
    }
}
