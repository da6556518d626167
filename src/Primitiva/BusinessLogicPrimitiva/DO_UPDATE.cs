/*
 * Updates an existing primitiva from a JSON body, then brings its derived rows up to date. It adds
 * any INPUT or OUTPUT parameters whose placeholders are new, and it refreshes or creates the
 * node-type item that points at the primitiva. The flow mirrors DO_CREATE, but parameters are only
 * added, never removed, and each step is saved on its own without a transaction. The stored
 * primitiva is returned, or an ErrorResult coded DO_UPDATE when the body is null, has id 0, names
 * no existing row, or a step throws.
 */
using System;
using System.Linq;
using System.Text.Json;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using Primitiva.Cache;

namespace Primitiva.BusinessLogicPrimitiva
{
    public class DO_UPDATE : IPrimitiva
    {
        public object Execute(Primitiva.Model.DBContext dbContext, ICache cache, Primitiva.ModelPrimitiva.Header header, string body)
        {
            var result = new ErrorResult { ErrorCode = "DO_UPDATE", ErrorMessage = "No se encuentra la primitiva a modificar" };
            object o = result;
            try
            {
                var primitiva = JsonSerializer.Deserialize<Primitiva.Model.Primitiva>(body);
                if (primitiva != null && primitiva.id != 0)
                {
                    var anterior = dbContext.general_primitivas.FirstOrDefault(r => r.id.Equals(primitiva.id));
                    if (anterior != null)
                    {
                        // Only the fields listed here are copied from the body. fechaCreacion and
                        // any field not named keep their stored values.
                        anterior.accionPrimitivaDO = primitiva.accionPrimitivaDO;
                        anterior.accionPrimitivaUNDO = primitiva.accionPrimitivaUNDO;
                        anterior.metodo = primitiva.metodo;
                        anterior.nombre = primitiva.nombre;
                        anterior.titulo = primitiva.titulo;
                        anterior.descripcion = primitiva.descripcion;
                        anterior.reintentos = primitiva.reintentos;
                        anterior.templateBodyJson = primitiva.templateBodyJson;
                        anterior.templateBodyJsonOutput = primitiva.templateBodyJsonOutput;
                        anterior.tiempoEsperaMilisegundos = primitiva.tiempoEsperaMilisegundos;
                        anterior.tiempoEsperaReintentos = primitiva.tiempoEsperaReintentos;
                        anterior.condicionRespuesta = primitiva.condicionRespuesta;
                        anterior.url = primitiva.url;
                        anterior.fechaModificacion = DateTime.Now;
                        // Clearing fechaEliminacion means that updating a primitiva DO_DELETE had
                        // marked brings it back as live.
                        anterior.fechaEliminacion = null;
                        dbContext.Entry(anterior).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dbContext.SaveChanges();
                        var operacion = "";
                        // The scan uses the incoming metodo, url and templates, which at this
                        // point equal the values just stored.
                        if (primitiva.metodo == "GET")
                            operacion = primitiva.url ?? "";
                        else
                            operacion = primitiva.url + " " + primitiva.templateBodyJson;

                        var pattern = @"{{((\w*)(.\w+|\[\d+\])+?)}}";
                        var listParameters = GetParameters.Get(operacion, pattern);
                        foreach (var par in listParameters)
                        {
                            // A placeholder counts as present only if a live INPUT row of this
                            // primitiva has that exact name. E.g. if {{c.id}} exists only as a
                            // deleted row, a fresh row is added instead of reviving the old one.
                            var primPar = dbContext.general_primitivas_parametros.FirstOrDefault(primPar => primPar.nombre.Equals(par) && primPar.idPrimitiva.Equals(primitiva.id) && primPar.fechaEliminacion == null && primPar.tipoParametro.Equals("INPUT"));
                            if (primPar == null)
                            {
                                primPar = new PrimitivaParametro
                                {
                                    descripcion = "",
                                    idPrimitiva = primitiva.id,
                                    nombre = par,
                                    idTipoDato = 1,
                                    tipoParametro = "INPUT"
                                };
                                dbContext.general_primitivas_parametros.Add(primPar);
                                dbContext.SaveChanges();
                            }
                        }

                        // A null output template is passed as an empty string instead.
                        listParameters = GetParameters.Get(primitiva.templateBodyJsonOutput ?? "", pattern);
                        foreach (var par in listParameters)
                        {
                            // Same rule as for inputs, but matched against live OUTPUT rows, so a
                            // name used both as input and as output gets one row of each type.
                            var primPar = dbContext.general_primitivas_parametros.FirstOrDefault(primPar => primPar.nombre.Equals(par) && primPar.idPrimitiva.Equals(primitiva.id) && primPar.fechaEliminacion == null && primPar.tipoParametro.Equals("OUTPUT"));
                            if (primPar == null)
                            {
                                primPar = new PrimitivaParametro
                                {
                                    descripcion = "",
                                    idPrimitiva = primitiva.id,
                                    nombre = par,
                                    idTipoDato = 1,
                                    tipoParametro = "OUTPUT"
                                };
                                dbContext.general_primitivas_parametros.Add(primPar);
                                dbContext.SaveChanges();
                            }
                        }
                        // Only the first item linked to this primitiva is refreshed. Its name,
                        // description and title follow the stored primitiva, and its deletion mark
                        // is cleared.
                        var tnItem = dbContext.general_tiposnodos_items.FirstOrDefault(tni => tni.idPrimitiva.Equals(anterior.id));
                        if (tnItem != null)
                        {
                            tnItem.nombre = anterior.nombre;
                            tnItem.descripcion = anterior.descripcion;
                            tnItem.titulo = anterior.titulo;
                            tnItem.fechaEliminacion = null;
                            dbContext.Entry(tnItem).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            dbContext.SaveChanges();
                        }
                        else
                        {
                            // No item exists yet, so one is created under a node type whose
                            // tipoNodo is "NodeBasic". DO_CREATE, by contrast, picks the type by
                            // numeric id.
                            TipoNodo? tipoNodo = null;
                            if (anterior.metodo == "GET")
                                tipoNodo = dbContext.general_tiposnodos.FirstOrDefault(tnod => tnod.tipoNodo.Equals("NodeBasic"));
                            else
                            {
                                // For any metodo other than GET, the loop leaves tipoNodo set to
                                // the last NodeBasic row the query returns. The query has no
                                // ordering, so that row depends on the order the database yields.
                                // For GET the first row is taken.
                                var tiposNodos = dbContext.general_tiposnodos.Where(tnod => tnod.tipoNodo.Equals("NodeBasic")).ToList();
                                foreach (var tn in tiposNodos)
                                    tipoNodo = tn;
                            }
                            // If no NodeBasic row exists at all, the update still succeeds without
                            // an item.
                            if (tipoNodo != null)
                            {
                                // Null description and title are stored as empty strings here,
                                // while DO_CREATE copies them as they are.
                                tnItem = new TipoNodoItem
                                {
                                    idTipoNodo = tipoNodo.id,
                                    nombre = primitiva.nombre,
                                    tipoNodoFuncional = null,
                                    descripcion = primitiva.descripcion ?? "",
                                    idPrimitiva = primitiva.id,
                                    titulo = primitiva.titulo ?? "",
                                };
                                dbContext.general_tiposnodos_items.Add(tnItem);
                                dbContext.SaveChanges();
                            }
                        }
                        // Returns the tracked entity as updated, not a reloaded copy.
                        o = anterior;
                    }
                    else
                    {
                        result.ErrorMessage = "la primitiva a modificar no existe";
                        return result;
                    }
                }
                else
                {
                    result.ErrorMessage = "el objeto primitiva es nulo o su id es cero";
                    return result;
                }
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                return result;
            }
            return o;
        }
    }
}
