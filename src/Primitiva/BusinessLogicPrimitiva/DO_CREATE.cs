/*
 * Creates a primitiva from a JSON body and, inside one database transaction, derives its
 * parameters and its node-type item. After the primitiva row is saved, double-brace placeholders
 * found in its URL become INPUT parameters; when the method is not GET, placeholders in the
 * request template are included too. Placeholders in templateBodyJsonOutput become OUTPUT
 * parameters. A node-type item pointing at the primitiva is then added under a node type chosen
 * from metodo. The stored primitiva is returned, or an ErrorResult coded DO_CREATE if the body is
 * null, has a nonzero id, or any step throws.
 */
using System;
using System.Text.Json;
using Primitiva.Model;
using Primitiva.ModelPrimitiva;
using Primitiva.Cache;
using System.Linq;

namespace Primitiva.BusinessLogicPrimitiva
{
    public class DO_CREATE : IPrimitiva
    {
        public object Execute(Primitiva.Model.DBContext dbContext, ICache cache, Primitiva.ModelPrimitiva.Header header, string body)
        {
            var result = new ErrorResult { ErrorMessage = "No se puede crear la primitiva", ErrorCode = "DO_CREATE" };
            object o = result;
            try
            {
                var primitiva = JsonSerializer.Deserialize<Primitiva.Model.Primitiva>(body);
                if (primitiva != null && primitiva.id == 0)
                {
                    // Disposing the transaction without reaching Commit rolls it back. An
                    // exception in any later step therefore undoes the primitiva, its parameters
                    // and the item together, and the catch returns the error.
                    using var transaccion = dbContext.Database.BeginTransaction();
                    primitiva.fechaCreacion = DateTime.Now;
                    primitiva.fechaEliminacion = null;
                    dbContext.general_primitivas.Add(primitiva);
                    // SaveChanges fills in primitiva.id, which every parameter and the node-type
                    // item below use as their idPrimitiva.
                    dbContext.SaveChanges();
                    dbContext.Entry(primitiva).Reload();
                    o = primitiva;
                    var operacion = "";
                    // For GET only the URL is scanned. Otherwise URL and body template are joined
                    // with a space, e.g. url "api/{{c.id}}" and template "{{c.nombre}}" give
                    // "api/{{c.id}} {{c.nombre}}".
                    if (primitiva.metodo == "GET")
                        operacion = primitiva.url ?? "";
                    else
                        operacion = primitiva.url + " " + primitiva.templateBodyJson;
                    // Matches placeholders such as {{pedido.cliente}} or {{items[0].id}}.
                    // DO_UPDATE scans with the same pattern.
                    string pattern = @"{{((\w*)(.\w+|\[\d+\])+?)}}";
                    var listParameters = GetParameters.Get(operacion, pattern);
                    foreach (var par in listParameters)
                    {
                        // Each name that GetParameters.Get returns becomes a new INPUT row with
                        // idTipoDato 1 and an empty description.
                        var primPar = new PrimitivaParametro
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
                    listParameters = GetParameters.Get(primitiva.templateBodyJsonOutput, pattern);

                    foreach (var par in listParameters)
                    {
                        var primPar = new PrimitivaParametro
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

                    // GET selects node type 1, SCRIPT selects 12, and any other metodo, including
                    // null, selects 9; e.g. POST gives 9.
                    var idTipoNodo = primitiva.metodo == "GET"
                        ? 1
                        : primitiva.metodo == "SCRIPT"
                            ? 12
                            : 9;
                    var tipoNodo = dbContext.general_tiposnodos.FirstOrDefault(tnod => tnod.id == idTipoNodo);
                    // If that node type row does not exist, no item is created, but the
                    // transaction is still committed.
                    if (tipoNodo != null)
                    {
                        var tnItem = new TipoNodoItem
                        {
                            idTipoNodo = tipoNodo.id,
                            nombre = primitiva.nombre,
                            tipoNodoFuncional = null,
                            descripcion = primitiva.descripcion,
                            idPrimitiva = primitiva.id,
                            titulo = primitiva.titulo,
                        };
                        dbContext.general_tiposnodos_items.Add(tnItem);
                        dbContext.SaveChanges();
                    }
                    transaccion.Commit();
                }
                else
                {
                    result.ErrorMessage = "el objeto primitiva es nulo o su id no es cero";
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
