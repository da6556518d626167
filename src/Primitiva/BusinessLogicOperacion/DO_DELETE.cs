/*
 * Deletes an operation named by the id in the JSON body together with its dependent rows. The
 * operation and its parameters are soft-deleted by stamping fechaEliminacion, while connections,
 * node primitive and template parameters, nodes and transformers are removed from the database.
 * When the header sets an expiration, a clone of the operation is cached before it is stamped, and
 * the soft-deleted operation is returned. Each step calls SaveChanges on its own, so an exception
 * part-way returns an ErrorResult after earlier steps have already been saved.
 */
using System;
using System.Linq;
using Primitiva.Cache;
using Primitiva.ModelPrimitiva;
using Primitiva.Model;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace Primitiva.BusinessLogicOperacion
{
    public class DO_DELETE : IPrimitiva
    {
        public object Execute(DBContext dbContext, ICache cache, Header header, string body)
        {
            var errorResult = new ErrorResult() { ErrorCode = "DO_DELETE", ErrorMessage = "No se encuentra la operacion a borrar" };
            object result = errorResult;
            try
            {
                var operacion = JsonSerializer.Deserialize<Operacion>(body);
                // Only the id is read from the body; zero or a null object is refused.
                if (operacion != null && operacion.id != 0)
                {
                    // The lookup does not test fechaEliminacion, so an operation that is already
                    // soft-deleted is found and gets new timestamps.
                    var operacionAnterior = dbContext.operaciones.FirstOrDefault(r => r.id.Equals(operacion.id));
                    if (operacionAnterior != null)
                    {
                        // The clone is taken before the timestamps below are changed.
                        if (header.expirationMilliseconds != 0)
                        {
                            cache.Set(
                                header.primitive + '_' + header.transactionId,
                                operacionAnterior.Clone(),
                                TimeSpan.FromMilliseconds(header.expirationMilliseconds));
                        }

                        operacionAnterior.fechaModificacion = DateTime.Now;
                        operacionAnterior.fechaEliminacion = DateTime.Now;
                        // Marking the entry Modified makes SaveChanges update all its columns, not
                        // only the changed ones.
                        dbContext.Entry(operacionAnterior).State = EntityState.Modified;
                        dbContext.SaveChanges();
                        // borrado de parámetros
                        var operaciones_parametros = dbContext.operaciones_parametros.Where(rp => rp.idOperacion.Equals(operacionAnterior.id)).ToList();
                        // Parameters are soft-deleted one by one, with a SaveChanges per item, so
                        // a failure midway leaves earlier ones already stamped.
                        foreach (var item in operaciones_parametros)
                        {
                            item.fechaModificacion = DateTime.Now;
                            item.fechaEliminacion = DateTime.Now;
                            dbContext.Entry(item).State = EntityState.Modified;
                            dbContext.SaveChanges();
                        }
                        // borrado de conexiones
                        var operaciones_conexiones = dbContext.operaciones_conexiones.Where(c => c.idOperacion.Equals(operacionAnterior.id)).ToList();
                        // Connections are removed outright, not stamped.
                        if (operaciones_conexiones.Count > 0)
                        {
                            dbContext.operaciones_conexiones.RemoveRange(operaciones_conexiones);
                            dbContext.SaveChanges();
                        }
                        // borrado de nodos
                        var operaciones_nodos = dbContext.operaciones_nodos.Where(on => on.idOperacion.Equals(operacionAnterior.id)).ToList();
                        // For each node, rows that point to it through idOperacionNodo are removed
                        // before the nodes themselves, so no such row is left pointing at a
                        // removed node.
                        foreach (var item in operaciones_nodos)
                        {
                            var operaciones_nodos_primitivas_parametros = dbContext.operaciones_nodos_primitivas_parametros.Where(opp => opp.idOperacionNodo.Equals(item.id)).ToList();
                            if (operaciones_nodos_primitivas_parametros.Count > 0)
                            {
                                dbContext.operaciones_nodos_primitivas_parametros.RemoveRange(operaciones_nodos_primitivas_parametros);
                                dbContext.SaveChanges();
                            }
                            var operaciones_nodos_templates_parametros = dbContext.operaciones_nodos_templates_parametros.Where(opp => opp.idOperacionNodo.Equals(item.id)).ToList();
                            if (operaciones_nodos_templates_parametros.Count > 0)
                            {
                                dbContext.operaciones_nodos_templates_parametros.RemoveRange(operaciones_nodos_templates_parametros);
                                dbContext.SaveChanges();
                            }
                        }
                        var operaciones_conexiones_nodos = dbContext.operaciones_conexiones.Where(oc => oc.idOperacion.Equals(operacionAnterior.id)).ToList();
                        if (operaciones_conexiones_nodos.Count > 0)
                        {
                            dbContext.operaciones_conexiones.RemoveRange(operaciones_conexiones_nodos);
                            dbContext.SaveChanges();
                        }
                        // Nodes are removed only after their dependent parameter rows and the
                        // operation's connections.
                        if (operaciones_nodos.Count > 0)
                        {
                            dbContext.operaciones_nodos.RemoveRange(operaciones_nodos);
                            dbContext.SaveChanges();
                        }

                        //borrado de transformadores
                        var operaciones_transformadores = dbContext.operaciones_transformadores.Where(ot => ot.idOperacion.Equals(operacionAnterior.id)).ToList();
                        // RemoveRange on an empty list marks nothing, and the following
                        // SaveChanges then has nothing to write.
                        dbContext.operaciones_transformadores.RemoveRange(operaciones_transformadores);
                        dbContext.SaveChanges();

                        // The returned entity is the tracked one, with fechaModificacion and
                        // fechaEliminacion set.
                        result = operacionAnterior;

                    }
                    else
                    {
                        errorResult.ErrorMessage = "la operacion a eliminar no existe";
                        result = errorResult;
                    }

                }
                else
                {
                    errorResult.ErrorMessage = "el objeto operacion es nulo o su id es cero";
                    result = errorResult;
                }
            }
            catch (Exception e)
            {
                errorResult.ErrorMessage = e.Message;
                result = errorResult;
            }
            return result;
        }
    }
}
