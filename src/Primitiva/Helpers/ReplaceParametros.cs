using Primitiva.Helpers;
using Primitiva.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Primitiva.Helpers
{
    /// <summary>
    /// Expands references written as prefix.name inside formula text. Each reference is replaced
    /// with the parameter value fetched over HTTP, formatted by its data type. The constructor
    /// loads the active variable types for the operaciones, productos and sistema tables. Replace
    /// then walks each type's prefix, repeatedly locating an occurrence, cutting the name at the
    /// nearest delimiter, and resolving which table id to use. It fetches the value and splices it
    /// into the formula, and any failure is rethrown as an exception.
    /// </summary>
    public class ReplaceParametros
    {
        public List<TipoVariable> _tipos;
        /// <summary>
        /// A name ends at the earliest of these characters; for "op.tasa*2" the name is "tasa". An
        /// opening parenthesis is not a delimiter.
        /// </summary>
        public string[] delimitadores = { " ", ".", "+", "-", "*", "/", "\\", 
                                            "=", ">", "<", "%", "&", "|", ")", ";", ",", "}", "\n" };

        public ReplaceParametros(DBContext dbContext)
        {
                
            // Only rows whose fechaEliminacion is null are kept, and the table names are compared
            // case-sensitively here.
            this._tipos = dbContext.general_tiposvariables.Where
                (tv => (tv.tabla.Equals("operaciones") || tv.tabla.Equals("productos") || tv.tabla.Equals("sistema")) 
                && tv.fechaEliminacion == null).ToList();
            
        }

        
        public string Replace(string formula,  int idOperacion, int? idProducto)
        {
            // Null or empty formulas are returned unchanged without any lookup.
            if (string.IsNullOrEmpty(formula))
                return formula;

            foreach (var tipo in this._tipos)
            {
                while(true)
                {
                    // The search restarts from the start after each splice, because the replaced
                    // occurrence no longer contains the prefix and dot.
                    int comandoIndex = formula.IndexOf(tipo.prefijo + ".");

                    if (comandoIndex == -1)
                        break;
                    
                    int maxIndex = Int32.MaxValue;
                    string parametro = null;
                    // Skips past the prefix and the dot: prefix "op" found at index 4 puts the
                    // name's start at 7.
                    comandoIndex = comandoIndex + tipo.prefijo.Length + 1;
                    
                    foreach (var item in delimitadores)
                    {
                        int posicionDelimitador = formula.IndexOf(item, comandoIndex);
                        if (posicionDelimitador != -1 && maxIndex > posicionDelimitador)
                        {
                            maxIndex = posicionDelimitador;
                        }
                    }
                    // With no delimiter after the name, it runs to the end of the formula, and
                    // maxIndex becomes the length so the trailing substring is empty.
                    if (maxIndex.Equals(Int32.MaxValue))
                    {
                        maxIndex = formula.Length;
                        parametro = formula.Substring(comandoIndex);
                    }
                    else
                    {
                        parametro = formula.Substring(comandoIndex, maxIndex - comandoIndex);
                    }

                    // SISTEMA uses 0 and table names outside the switch also keep 0. A null
                    // idProducto is formatted as an empty path segment.
                    int? idTabla = 0;
                    switch (tipo.tabla.ToUpper().Trim())
                    {
                        case "SISTEMA":
                            idTabla = 0;
                            break;
                        case "PRODUCTOS":
                            idTabla = idProducto;
                            break;
                        case "OPERACIONES":
                            idTabla = idOperacion;
                            break;
                    }


                    try
                    {
                        
                        // Table name "operaciones", idOperacion 12 and name "Tasa" produce the
                        // path "operaciones/12/parametros/get/tasa"; only the name is lowercased.
                        HttpRequestMessage requestMessage = Primitiva.Helpers.KrakenD.NewRequest(HttpMethod.Get, 
                            string.Format("{0}/{1}/parametros/get/{2}", tipo.tabla, idTabla, parametro.ToLower()));

                        // A timeout of 0 keeps HttpClient's default, and .Result blocks until the
                        // body text is read.
                        ParameterResponse parameterResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ParameterResponse>
                            (Primitiva.Helpers.KrakenD.SendSync(requestMessage, 0).Result);

                        if (parameterResponse != null)
                        {
                            string ReemplazarPor = parameterResponse.value.valor;
                            // TEXTO, FECHA and IMAGEN values are wrapped in double quotes. LOGICO
                            // values are lowercased, with "0" and "1" mapped to false and true.
                            // Other types are inserted as returned.
                            switch (parameterResponse.value.tipoDato)
                            {
                                case "TEXTO": //TEXTO
                                case "FECHA":
                                case "IMAGEN":
                                    ReemplazarPor = "\""+ parameterResponse.value.valor + "\"";
                                    break;
                                case "LOGICO": //LOGICO
                                    ReemplazarPor = ReemplazarPor.ToLower();
                                    if (ReemplazarPor == "0")
                                        ReemplazarPor = "false";
                                    if (ReemplazarPor == "1")
                                        ReemplazarPor = "true";
                                    break;

                            }

                            // For "a+op.tasa*2" with value 5: the prefix starts at 2, the name at
                            // 5 and the delimiter at 9. Keeping "a+" plus "5" plus "*2" gives
                            // "a+5*2".
                            formula = formula.Substring(0, comandoIndex - tipo.prefijo.Length - 1) + ReemplazarPor + formula.Substring(maxIndex);

                        }
                        else { 
                            throw new Exception("El parametro " + parametro + " especificado en una fórmula es inválido");
                        }
                    }
                    catch(Exception ex)
                    {
                        // Every failure, including the null-response case above, is rethrown as a
                        // new exception whose message starts with a fixed prefix followed by the
                        // original message.
                        throw new Exception("Error accediendo al parametro especificado " + ex.Message);
                    }

                }




            }


            return formula;
        }
    }
}
