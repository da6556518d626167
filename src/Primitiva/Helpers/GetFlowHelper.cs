/*
 * Builds the editor's view of one operation's flow from the database. Each node row of the
 * operation becomes a NodeBasic, and each connection row becomes a ConexionBasic. All of them go
 * into one flat list, with nodes first and connections after. A node's display type, functional
 * type and colours come from its node type item, falling back to the parent node type. PRIMITIVA
 * and UI nodes also get one field per stored parameter link. GetTransformador shapes the optional
 * transformer behind both field values and connection conditions, and any exception while building
 * is returned as an ErrorResult instead of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Primitiva.Helpers
{
    public class GetFlowHelper
    {
        public GetFlowHelper()
        {
        }

        /// <summary>
        /// The return type is object because the result is either the node-and-edge list or an
        /// ErrorResult, so callers must check which one they got. Each node costs two type lookups
        /// plus one lookup per parameter link.
        /// </summary>
        public object GetFlow(Model.DBContext dbContext, int idOperacion)
        {
            // Nodes and connections share this untyped list so that the response serializes as a
            // single array. An operation with no rows yields an empty array, not an error.
            List<object> response = new List<object>();

            try
            {
                //Leemos los nodos
                var nodos = dbContext.operaciones_nodos.Where(on => on.idOperacion.Equals(idOperacion)).ToList();
                // The node list is kept after this loop because the connection loop uses it to
                // turn stored node row ids back into guids.
                foreach (Model.OperacionNodo n in nodos)
                {
                    var tipoNodoItem = dbContext.general_tiposnodos_items.FirstOrDefault(tni => tni.id.Equals(n.idTipoNodoItem));
                    var tn = dbContext.general_tiposnodos.FirstOrDefault(tn => tn.id.Equals(tipoNodoItem.idTipoNodo));

                    // The node is identified by its guid, not its row id, and connections refer to
                    // it the same way. Item-level tipoNodo and tipoNodoFuncional win over the
                    // parent type's. For example, an item with tipoNodo null under a type with
                    // "NodeBasic" gives "NodeBasic". The colours always come from the parent type.
                    Model.NodeBasic nb = new Model.NodeBasic()
                    {
                        id = n.guid,
                        position = new Model.Position() { x = n.posicionX, y = n.posicionY },
                        type = tipoNodoItem.tipoNodo ?? tn.tipoNodo,
                        data = new Model.NodeBasicData()
                        {
                            idTipo = n.idTipoNodoItem,
                            tipoNodo = tipoNodoItem.tipoNodo ?? tn.tipoNodo,
                            tipoNodoFuncional = tipoNodoItem.tipoNodoFuncional ?? tn.tipoNodoFuncional,
                            nombreOriginal = tipoNodoItem.nombre,
                            label = tipoNodoItem.titulo,
                            nombre = n.nombre,
                            bgColor = tn.colorFondo,
                            fontColor = tn.colorFrente,
                            idPrimitiva = n.idPrimitiva,
                            idTemplate = n.idTemplate,
                            transitorio = n.transitorio,
                            descripcion = n.contenido,
                            anotacion = n.anotacion,
                            campoIteracion = n.campoIteracion,
                            script = n.script,
                            idOperacionDestino = n.idOperacionDestino,
                            fields = new List<Model.NodeBasicField>()
                        }
                    };

                    // The match is exact and case-sensitive. Any other functional type, or a null
                    // one, keeps an empty fields list.
                    if (nb.data.tipoNodoFuncional == "PRIMITIVA")
                    {
                        // Each link row holds this node's value for one catalogue parameter. The
                        // catalogue row supplies the name and description. The field id is the
                        // link id, so a later save can match the field to its existing link.
                        var links = dbContext.operaciones_nodos_primitivas_parametros.Where(onpp => onpp.idOperacionNodo.Equals(n.id)).ToList();
                        foreach (Model.OperacionNodoPrimitivaParametro link in links)
                        {
                            var parametro = dbContext.general_primitivas_parametros.FirstOrDefault(gpp => gpp.id.Equals(link.idPrimitivaParametro));
                            nb.data.fields.Add(new Model.NodeBasicField()
                            {
                                id = link.id,
                                idParametro = parametro.id,
                                nombre = parametro.nombre,
                                descripcion = parametro.descripcion,
                                value = GetTransformador(dbContext, link.idTransformador)
                            });
                        }
                    }
                    else if (nb.data.tipoNodoFuncional == "UI")
                    {
                        // Same as the PRIMITIVA branch, but against template parameter links and
                        // the template parameter catalogue.
                        var links = dbContext.operaciones_nodos_templates_parametros.Where(ontp => ontp.idOperacionNodo.Equals(n.id)).ToList();
                        foreach (Model.OperacionNodoTemplateParametro link in links)
                        {
                            var parametro = dbContext.general_templates_parametros.FirstOrDefault(gtp => gtp.id.Equals(link.idTemplateParametro));
                            nb.data.fields.Add(new Model.NodeBasicField()
                            {
                                id = link.id,
                                idParametro = parametro.id,
                                nombre = parametro.nombre,
                                descripcion = parametro.descripcion,
                                value = GetTransformador(dbContext, link.idTransformador)
                            });
                        }
                    }

                    // The node is added only after its fields are filled.
                    response.Add(nb);
                }

                //Leemos las conexiones
                var conexiones = dbContext.operaciones_conexiones.Where(oc => oc.idOperacion.Equals(idOperacion)).ToList();
                // Endpoints are stored as node row ids and mapped back to guids through this
                // operation's node list. If an endpoint is not among those nodes, source or target
                // becomes null.
                foreach (Model.OperacionConexion c in conexiones)
                {
                    // Every connection gets the fixed type "EdgeButton". Its condition is the
                    // transformer it points to, or null.
                    response.Add(new Model.ConexionBasic()
                    {
                        id = c.guid,
                        source = nodos.FirstOrDefault(on => on.id.Equals(c.idOperacionNodoOrigen))?.guid,
                        target = nodos.FirstOrDefault(on => on.id.Equals(c.idOperacionNodoDestino))?.guid,
                        type = "EdgeButton",
                        data = new Model.ConexionBasicData()
                        {
                            etiqueta = c.etiqueta,
                            tipoConexion = c.tipoConexion,
                            condicion = GetTransformador(dbContext, c.idTransformador)
                        }
                    });
                }

                return response;
            }
            catch (Exception e)
            {
                // Whatever failed, the partly built list is dropped and only the error code and
                // the exception message are returned.
                return new ModelPrimitiva.ErrorResult() { ErrorCode = "OPERACIONES-00", ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Returns null when the id is null or when no transformer row has that id. In both cases
        /// the field value or edge condition serializes as null.
        /// </summary>
        private Model.TransformadorReturn GetTransformador(Model.DBContext dbContext, int? idTransformador)
        {
            // The null check comes first, so no query runs for a missing id.
            var transformador = idTransformador == null ? null : dbContext.operaciones_transformadores.FirstOrDefault(ot => ot.id.Equals(idTransformador.Value));
            if (transformador == null)
            {
                return null;
            }

            return new Model.TransformadorReturn()
            {
                id = transformador.id,
                idOperacion = transformador.idOperacion,
                tipoTransformacion = transformador.tipoTransformacion,
                valorOrigen = transformador.valorOrigen,
                valorDestino = transformador.valorDestino,
                formula = transformador.formula
            };
        }
    }
}
