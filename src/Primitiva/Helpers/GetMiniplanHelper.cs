/*
 * Builds the description of a named operation, its "miniplan", from database tables and returns it
 * to the caller. The operation row is found by name, and then each of its nodes becomes a
 * NodeMiniplan. Each NodeMiniplan carries its outgoing connections, the primitive it calls with
 * that primitive's parameters and monitor, and the parameters of its template.
 * processTemplateParameters handles the template parameters and recurses into nested templates.
 * Node scripts and every transformer formula pass through one shared ReplaceParametros, which
 * receives the operation and product ids. Any exception while building is turned into an
 * ErrorResult instead of a Miniplan.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;

namespace Primitiva.Helpers
{
    /// <summary>
    /// Keeps no state of its own, so the database context is passed into every call.
    /// </summary>
    public class GetMiniplanHelper
    {
        public GetMiniplanHelper()
        {
        }

        /// <summary>
        /// Returns object because the result is either a Miniplan or an ErrorResult, so the caller
        /// must check which type it got. The name match ignores case and surrounding spaces on both
        /// sides and skips operations that have a fechaEliminacion.
        /// </summary>
        public object GetMiniplan(Model.DBContext dbContext, string operacion)
        {

            // Starts with an empty node list, so an operation that has no nodes still returns a
            // valid Miniplan.
            Model.Miniplan response = new Model.Miniplan()
            {
                idOperacion = 0,
                idProducto = null,
                nodos = new List<Model.NodeMiniplan>()
            };

            Console.WriteLine("Entramos al miniplan");

            // One instance serves the whole build, including the recursive template calls, which
            // receive it as a parameter.
            ReplaceParametros replaceParametros = new ReplaceParametros(dbContext);

            try
            {
                //Leemos la Operacion
                var dboperacion = dbContext.operaciones.FirstOrDefault(o => o.nombre.ToLower().Trim().Equals(operacion.ToLower().Trim()) && o.fechaEliminacion == null);
                Console.WriteLine("Miniplan leido");
                // If no live operation matches, dboperacion is null, this dereference throws, and
                // the catch turns it into the MINIPLAN-00 result.
                var idOperacion = dboperacion.id;
                // Both ids must be set here, before the node loop, because every Replace call
                // below reads them from response.
                response.idOperacion = idOperacion ;
                response.idProducto = dboperacion.idProducto;

                //Leemos los monitores
                var monitores = dbContext.operaciones_monitores.Where(m => m.idOperacion.Equals(idOperacion) && m.fechaEliminacion == null).ToList();


                //Leemos los nodos
                var nodos = dbContext.operaciones_nodos.Where(on => on.idOperacion.Equals(idOperacion)).ToList();
                // Monitors were loaded once above and are reused for every node. Unlike monitors,
                // nodes are not filtered by fechaEliminacion. Each node row produces exactly one
                // NodeMiniplan, in query order.
                foreach (Model.OperacionNodo n in nodos)
                {
                    var tipoNodoItem = dbContext.general_tiposnodos_items.FirstOrDefault(tni => tni.id.Equals(n.idTipoNodoItem));
                    // The node type is read only as a fallback, used when the item's own
                    // tipoNodoFuncional is null.
                    var tn = dbContext.general_tiposnodos.FirstOrDefault(tn => tn.id.Equals(tipoNodoItem.idTipoNodo));

                    // Nodes are identified by guid in the output, and connections refer to their
                    // targets by that guid rather than by database id.
                    Model.NodeMiniplan nb = new Model.NodeMiniplan()
                    {
                        id = n.guid,
                        idPrimitiva = n.idPrimitiva,
                        idTemplate = n.idTemplate,
                        transitorio = n.transitorio.GetValueOrDefault(),
                        nombre = n.nombre,
                        campoIteracion = n.campoIteracion,
                        idOperacionDestino = n.idOperacionDestino,
                        script = replaceParametros.Replace(n.script, response.idOperacion, response.idProducto),
                        tipoNodoFuncional = tipoNodoItem.tipoNodoFuncional ?? tn.tipoNodoFuncional,
                        parametros = new List<Model.TransformadorMiniplan>(),
                        primitiva = null,
                        conexiones = new List<Model.ConexionMiniplan>()
                    };

                    // Selects the connections leaving this node, matched by its database id.
                    List<Model.OperacionConexion> conexiones = dbContext.operaciones_conexiones.Where(on => on.idOperacion.Equals(idOperacion) && on.idOperacionNodoOrigen.Equals(n.id)).ToList();

                    foreach (Model.OperacionConexion c in conexiones)
                    {

                        var nodoDestino = dbContext.operaciones_nodos.FirstOrDefault(on => on.id.Equals(c.idOperacionNodoDestino));
                        // A connection whose destination row is missing is dropped without an
                        // error.
                        if (nodoDestino != null)
                        {
                            Model.ConexionMiniplan conexion = new Model.ConexionMiniplan()
                            {
                                target = nodoDestino.guid,
                                tipoConexion = c.tipoConexion,
                                condicion = null
                            };

                            // condicion stays null unless the connection names a transformer that
                            // exists.
                            if (c.idTransformador != null)
                            {
                                var transformador = dbContext.operaciones_transformadores.FirstOrDefault(ot => ot.id.Equals(c.idTransformador));
                                if (transformador != null)
                                {
                                    Model.TransformadorMiniplanConexion tmc = new Model.TransformadorMiniplanConexion()
                                    {
                                        formula = replaceParametros.Replace(transformador.formula, response.idOperacion, response.idProducto),
                                    };
                                    conexion.condicion = tmc;
                                }
                            }

                            nb.conexiones.Add(conexion);
                        }
                    }


                    // Only nodes bound to a primitive get a primitiva object. For all other nodes
                    // it stays null.
                    if (n.idPrimitiva != null)
                    {
                        string monitor = null;
                        int frecuenciaMilisegundos = 0;

                        // Uses the first matching monitor. With none, monitor stays null and
                        // frecuenciaMilisegundos stays 0.
                        var datosMonitor = monitores.FirstOrDefault(mo => mo.idPrimitiva.Equals(n.idPrimitiva));
                        if(datosMonitor != null)
                        {
                            monitor = datosMonitor.monitor;
                            frecuenciaMilisegundos = datosMonitor.frecuenciaMilisegundos;
                        }


                        //si el nodo usa una primitiva, la añadiré a la respuesta dentro del nodo
                        var dbPrimitiva = dbContext.general_primitivas.FirstOrDefault(gp => gp.id.Equals(n.idPrimitiva));

                        // The cast is valid because idPrimitiva was checked above. If the
                        // primitive row is missing, dbPrimitiva is null, this throws, and the
                        // whole call returns MINIPLAN-00.
                        nb.primitiva = new Model.PrimitivaMiniplan()
                        {
                            idPrimitiva = (int)n.idPrimitiva,
                            accionPrimitivaDO = dbPrimitiva.accionPrimitivaDO,
                            accionPrimitivaUNDO = dbPrimitiva.accionPrimitivaUNDO,
                            metodo = dbPrimitiva.metodo,
                            tiempoEsperaMilisegundos = dbPrimitiva.tiempoEsperaMilisegundos,
                            reintentos = dbPrimitiva.reintentos,
                            tiempoEsperaReintentos=dbPrimitiva.tiempoEsperaReintentos,
                            url = dbPrimitiva.url,
                            templateBodyJson = dbPrimitiva.templateBodyJson,
                            condicionRespuesta = dbPrimitiva.condicionRespuesta,
                            monitor = monitor,
                            frecuenciaMilisegundos = frecuenciaMilisegundos
                        };

                        // Only the primitive's non-deleted parameters are emitted.
                        List<Model.PrimitivaParametro> parametrosPrimitiva = dbContext.general_primitivas_parametros.Where(gpp => gpp.idPrimitiva.Equals(n.idPrimitiva) && gpp.fechaEliminacion == null).ToList();
                        foreach (Model.PrimitivaParametro parametro in parametrosPrimitiva)
                        {
                            var tipoDato = dbContext.general_tiposdatos.FirstOrDefault(td => td.id.Equals(parametro.idTipoDato));
                            Model.TransformadorMiniplan tm = new Model.TransformadorMiniplan()
                            {
                                nombre = parametro.nombre,
                                tipoDatoPrimitivo = tipoDato.tipoPrimitivo,
                                tipoParametro = parametro.tipoParametro,
                                id = parametro.id,
                                idParametroContenedor = parametro.idParametroContenedor
                            };

                            // The comparison is case-sensitive. OUTPUT parameters are added with
                            // no binding lookup, so they carry no formula.
                            if (parametro.tipoParametro.Equals("OUTPUT"))
                            {
                                nb.parametros.Add(tm);
                            }
                            else
                            {
                                // The binding is specific to this node and this parameter. When
                                // there is no binding or no transformer, the parameter is still
                                // added, just without formula fields.
                                var onpp = dbContext.operaciones_nodos_primitivas_parametros.FirstOrDefault(onpp => onpp.idOperacionNodo.Equals(n.id) && onpp.idPrimitivaParametro.Equals(parametro.id));

                                if (onpp != null)
                                {
                                    if (onpp.idTransformador != null)
                                    {
                                        var transformador = dbContext.operaciones_transformadores.FirstOrDefault(t => t.id.Equals(onpp.idTransformador));
                                        if (transformador != null)
                                        {
                                            tm.formula = replaceParametros.Replace(transformador.formula, response.idOperacion, response.idProducto);
                                            tm.tipoTransformacion = transformador.tipoTransformacion;
                                            tm.valorOrigen = transformador.valorOrigen;
                                            tm.valorDestino = transformador.valorDestino;
                                        }
                                    }
                                }

                                nb.parametros.Add(tm);
                            }
                        }
                    }


                    // A node can have both a primitive and a template. In that case the template
                    // parameters are appended after the primitive ones in the same parametros
                    // list.
                    if (n.idTemplate != null)
                    {

                        var dbTemplate = dbContext.general_templates.FirstOrDefault(t => t.id.Equals(n.idTemplate));
                        nb.nombreTemplate = dbTemplate.nombre;
                        // padre is null at the top level. Nested parameters get the name of their
                        // container instead.
                        nb = processTemplateParameters(dbContext, n, n.idTemplate, nb, null, response, replaceParametros);

                    }


                    response.nodos.Add(nb);
                }

                return response;

            }
            catch (Exception e)
            {
                // Any partial response is discarded. Only the exception message reaches the
                // caller.
                return new ModelPrimitiva.ErrorResult() { ErrorCode = "MINIPLAN-00", ErrorMessage = e.Message };
            }


        }



        /// <summary>
        /// Flattens a template's parameters, and those of any nested templates, depth-first into
        /// nb.parametros, tagging each one with padre. For example, a TEMPLATE parameter "cliente"
        /// that links to a template with "nombre" and "dni" yields cliente (padre null), then
        /// nombre and dni (padre "cliente"). Nested parameters look up their bindings with the same
        /// node id n.
        /// </summary>
        private Model.NodeMiniplan processTemplateParameters(Model.DBContext dbContext, Model.OperacionNodo n, int? idTemplate, Model.NodeMiniplan nb, string padre, Model.Miniplan response, ReplaceParametros replaceParametros)
        {
            //Cargamos los parámetros asociados y los añadimos al json
            var parametrosTemplate = dbContext.general_templates_parametros.Where(gtp => gtp.idTemplate.Equals(idTemplate) && gtp.fechaEliminacion == null).ToList();

            foreach (Model.TemplateParametro parametro in parametrosTemplate)
            {
                var tipoDato = dbContext.general_tiposdatos.FirstOrDefault(td => td.id.Equals(parametro.idTipoDato));
                Model.TransformadorMiniplan tm = new Model.TransformadorMiniplan()
                {
                    id = parametro.id,
                    idParametroContenedor = parametro.idParametroContenedor,
                    nombre = parametro.nombre,
                    padre = padre,
                    tipoDatoPrimitivo = tipoDato.tipoPrimitivo,
                    tipoParametro = parametro.tipoParametro
                };

                if (parametro.tipoParametro == "OUTPUT")
                {
                    //Si es output viene de Primitiva. No hacemos nada le añadimos solo la cabecera
                    nb.parametros.Add(tm);
                }
                else
                {
                    // Container parameters get only a header entry and no transformer lookup.
                    // Their contents come from the linked template.
                    if (tipoDato.tipoPrimitivo.Equals("TEMPLATE") || tipoDato.tipoPrimitivo.Equals("ARRAY_TEMPLATE"))
                    {
                        //Si es de tipo TEMPLATE / ARRAY_TEMPLATE añadimos la cabecera y si tiene relación hija la buscamos
                        nb.parametros.Add(tm);

                        if (parametro.idTemplateRelacionado != null)
                        {
                            // Recursing right after adding the header places the children directly
                            // after their container in the list.
                            nb = processTemplateParameters(dbContext, n, parametro.idTemplateRelacionado, nb, parametro.nombre, response, replaceParametros);
                        }

                    }
                    else
                    {
                        //Si es de tipo normal lo añademos directamente
                        var ontp = dbContext.operaciones_nodos_templates_parametros.FirstOrDefault(ontp => ontp.idOperacionNodo.Equals(n.id) && ontp.idTemplateParametro.Equals(parametro.id));

                        // The binding is keyed by the node's database id and the template
                        // parameter id. Without a binding, the parameter is added with no formula.
                        if (ontp != null)
                        {
                            if (ontp.idTransformador != null)
                            {
                                var transformador = dbContext.operaciones_transformadores.FirstOrDefault(t => t.id.Equals(ontp.idTransformador));
                                if (transformador != null)
                                {
                                    tm.formula = replaceParametros.Replace(transformador.formula, response.idOperacion, response.idProducto);
                                    tm.tipoTransformacion = transformador.tipoTransformacion;
                                    tm.valorOrigen = transformador.valorOrigen;
                                    tm.valorDestino = transformador.valorDestino;
                                }

                            }
                        }

                        nb.parametros.Add(tm);

                    }
                }


            }

            // Returns the same instance that was passed in. The reassignment at the call sites
            // keeps that same object.
            return nb;
        }

    }
}
