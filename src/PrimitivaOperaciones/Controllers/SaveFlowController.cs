/*
 * Saves a whole flow diagram for one operation in a single database transaction. The body is a
 * JSON array of nodes and edges, and each element is inserted or updated by its guid, together
 * with its parameter rows and their Transformador rows. Every row written in the request gets the
 * same timestamp string in fechaModificacion. A final sweep then deletes every row of the
 * operation that lacks that stamp, so whatever the array leaves out is removed. A new node must
 * come earlier in the array than any edge that uses it, because an edge finds its ends by querying
 * nodes already saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Primitiva.Model;
using System.Text.Json;
using Newtonsoft.Json;
using static System.Net.Mime.MediaTypeNames;
using PrimitivaOperaciones.Controllers;
using System.Globalization;
using Primitiva.ModelPrimitiva;

namespace PrimitivaOperaciones.Controllers
{
    /// <summary>
    /// The [controller] token makes the route api/SaveFlow. The route template does not name
    /// idOperacion, so with [ApiController] that simple parameter binds from the query string.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class SaveFlowController : ControllerBase
    {
        /// <summary>
        /// Context handed in by the constructor. Every lookup, insert, update and delete in
        /// PostAsync runs through it, inside the one transaction opened on it.
        /// </summary>
        private DBContext dbContext;

        public SaveFlowController(DBContext context)
        {
            dbContext = context;
        }

        /// <summary>
        /// Handles the POST that carries the operation id and the flow array. It returns Ok with a
        /// status text after commit, or BadRequest with an ErrorResult on any exception. It runs
        /// synchronously, and each SaveChanges blocks until the write completes.
        /// </summary>
        [HttpPost]
        public IActionResult PostAsync(int idOperacion, [FromBody] JsonElement model)
        {
            // One stamp for the whole request: two digits each for day, month, year, hour, minute
            // and second, then seven fractional-second digits, 19 characters in all. It goes into
            // fechaModificacion of every node, parameter, connection and transformer this request
            // creates or updates. The sweep at the end compares against this exact string to find
            // rows the request did not touch.
            String momentoOperacion = DateTime.Now.ToString("ddMMyyHHmmssfffffff", CultureInfo.InvariantCulture);
                // Everything from the first read of the body to Commit sits inside this try. A
                // malformed body, a failed lookup and a database error therefore all end in the
                // catch below.
                try
                {
                    // Each SaveChanges below writes within this transaction. Later queries in the
                    // same request see earlier writes, for example an edge finding a node inserted
                    // just before it. Nothing is kept unless Commit is reached, and leaving the
                    // block without Commit disposes and rolls back the transaction.
                    using var transaccion = dbContext.Database.BeginTransaction();
                    // GetArrayLength throws if the body is not a JSON array, and that ends in the
                    // catch as a 400. Elements are handled strictly in array order, which is why a
                    // node must precede the edges that reference it.
                    for (int iContador = 0; iContador < model.GetArrayLength(); iContador++)
                    {
                        // The element's raw JSON text is parsed into ElementType only to read its
                        // type. Each case below parses the same text again into the full shape it
                        // needs.
                        ElementType elementType = JsonConvert.DeserializeObject<ElementType>(model[iContador].ToString());

                        // A type that matches no case is ignored. Any stored row with that guid
                        // then keeps an older fechaModificacion and is deleted by the sweep.
                        switch (elementType.type)
                        {
                            // All seven node kinds share the NodeBasic shape and one save path;
                            // only NodeStart gets extra handling.
                            case "NodeStart":
                            case "NodeBasic":
                            case "NodeUI":
                            case "NodeSticky":
                            case "NodeIterator":
                            case "NodeProcess":
                            case "NodeOperation":
                                // The code reads data and position of the parsed node without null
                                // checks. A node element lacking either throws further down, and
                                // the whole request fails with nothing saved.
                                NodeBasic nodeBasic = JsonConvert.DeserializeObject<NodeBasic>(model[iContador].ToString());

                                //1. Save/Update node
                                OperacionNodo operacionNodo = dbContext.operaciones_nodos.FirstOrDefault(n => n.guid.Equals(nodeBasic.id));
                                // The lookup above matches by guid alone, not by idOperacion. A
                                // guid already stored under another operation is therefore updated
                                // in place and keeps its stored idOperacion, because the update
                                // branch never reassigns it.
                                if(elementType.type.Equals("NodeStart"))
                                {
                                    // For NodeStart, the client's idTipo is replaced by the id of
                                    // the first TipoNodoItem whose tipoNodo is NodeStart. If no
                                    // such row exists, tipoNodoItem is null and the next statement
                                    // throws, failing the request.
                                    TipoNodoItem tipoNodoItem = dbContext.general_tiposnodos_items.FirstOrDefault(tni => tni.tipoNodo.Equals("NodeStart"));
                                    nodeBasic.data.idTipo = tipoNodoItem.id;
                                }
                                    

                                // Holds the saved node after either branch. Afterwards only its id
                                // is read, as the owner key of the node's parameter rows.
                                OperacionNodo nodoFinal = null;
                                // No row with this guid yet, so insert; otherwise the else branch
                                // updates the row that was found.
                                if (operacionNodo == null)
                                {
                                    // fechaCreacion and fechaModificacion both take the request
                                    // stamp, which keeps the new node out of the final sweep.
                                    OperacionNodo operacionNodoNew = new OperacionNodo()
                                    {
                                        idOperacion = idOperacion,
                                        anotacion = nodeBasic.data.anotacion,
                                        campoIteracion = nodeBasic.data.campoIteracion,
                                        script = nodeBasic.data.script,
                                        idPrimitiva = nodeBasic.data.idPrimitiva,
                                        idTemplate = nodeBasic.data.idTemplate,
                                        transitorio = nodeBasic.data.transitorio,
                                        idTipoNodoItem = nodeBasic.data.idTipo,
                                        idOperacionDestino = nodeBasic.data.idOperacionDestino,

                                        id = 0, //top maximo + 1
                                        guid = nodeBasic.id,
                                        contenido = nodeBasic.data.descripcion,
                                        nombre = nodeBasic.data.nombre,
                                        posicionX = nodeBasic.position.x,
                                        posicionY = nodeBasic.position.y,
                                        fechaCreacion = momentoOperacion,
                                        fechaModificacion = momentoOperacion,
                                        fechaEliminacion = null
                                    };
                                    // The node is saved at once rather than at the end. It then
                                    // has its stored id before its parameters are written, and a
                                    // later edge in the same array can find it by guid.
                                    dbContext.operaciones_nodos.Add(operacionNodoNew);
                                    dbContext.SaveChanges();

                                    //Asegura que contenga el id
                                    dbContext.Entry(operacionNodoNew).Reload();

                                    // The clone is taken after the reload, so it carries the
                                    // stored id that parameter rows use as idOperacionNodo.
                                    nodoFinal = (OperacionNodo)operacionNodoNew.Clone();
                                }

                                else
                                {
                                    //Se actualizan campos
                                    operacionNodo.anotacion = nodeBasic.data.anotacion;
                                    operacionNodo.campoIteracion = nodeBasic.data.campoIteracion;
                                    operacionNodo.script = nodeBasic.data.script;
                                    operacionNodo.idOperacionDestino = nodeBasic.data.idOperacionDestino;
                                    operacionNodo.idPrimitiva = nodeBasic.data.idPrimitiva;
                                    operacionNodo.idTemplate = nodeBasic.data.idTemplate;
                                    operacionNodo.idTipoNodoItem = nodeBasic.data.idTipo;
                                    operacionNodo.transitorio = nodeBasic.data.transitorio;
                                    
                                    // descripcion is written to contenido, the same mapping as on
                                    // insert.
                                    operacionNodo.contenido = nodeBasic.data.descripcion;
                                    operacionNodo.nombre = nodeBasic.data.nombre;
                                    operacionNodo.posicionX = nodeBasic.position.x;
                                    operacionNodo.posicionY = nodeBasic.position.y;
                                    // Restamping is what keeps an existing node from being swept;
                                    // fechaEliminacion is cleared in the same step.
                                    operacionNodo.fechaModificacion = momentoOperacion;
                                    operacionNodo.fechaEliminacion = null;
                                    // Setting the entry state to Modified makes the update write
                                    // every column of the node, not only the ones assigned above.
                                    dbContext.Entry(operacionNodo).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                    dbContext.SaveChanges();

                                    nodoFinal = (OperacionNodo)operacionNodo.Clone();

                                }

                                //2. Obtiene fields
                                if(nodeBasic.data.tipoNodoFuncional == "PRIMITIVA")
                                {
                                    // With fields null nothing is restamped here, so the sweep
                                    // deletes every existing primitive parameter of this node.
                                    if (nodeBasic.data.fields != null)
                                    {
                                        // Each field is inserted or updated together with its
                                        // optional transformer. The lookup below needs both the
                                        // node id and the field's own id. A field whose id matches
                                        // no row of this node, such as a newly added one, becomes
                                        // a new row.
                                        foreach(var field in nodeBasic.data.fields)
                                        {
                                            //Buscar si existe
                                            OperacionNodoPrimitivaParametro operacionNodoPrimitivaParametro = dbContext.operaciones_nodos_primitivas_parametros.FirstOrDefault(onpp => onpp.idOperacionNodo.Equals(nodoFinal.id) && onpp.id.Equals(field.id));
                                            if (operacionNodoPrimitivaParametro == null)
                                            {
                                                // idTransformador is filled in only after the
                                                // transformer below, if any, has been saved, because
                                                // the transformer needs a stored id first.
                                                OperacionNodoPrimitivaParametro operacionNodoPrimitivaParametroNew = new OperacionNodoPrimitivaParametro()
                                                {
                                                    idOperacionNodo = nodoFinal.id,
                                                    idPrimitivaParametro = field.idParametro,
                                                    fechaCreacion = momentoOperacion,
                                                    fechaModificacion = momentoOperacion,
                                                    fechaEliminacion = null
                                                };

                                                //2.a Save transformador
                                                if (field.value != null)
                                                {
                                                    // The transformer comes from field.value and is tied
                                                    // to the operation through idOperacion rather than
                                                    // to the node. That link is how the final sweep
                                                    // finds it.
                                                    Transformador transformador = new Transformador()
                                                    {
                                                        formula = field.value.formula,
                                                        idOperacion = idOperacion,
                                                        tipoTransformacion = field.value.tipoTransformacion,
                                                        valorDestino = field.value.valorDestino,
                                                        valorOrigen = field.value.valorOrigen,
                                                        

                                                        fechaModificacion = momentoOperacion,
                                                        fechaCreacion = momentoOperacion,
                                                        fechaEliminacion = null
                                                    };
                                                    dbContext.operaciones_transformadores.Add(transformador);
                                                    dbContext.SaveChanges();
                                                    // Reloaded so that transformador.id holds the stored
                                                    // key before it is copied into the new parameter.
                                                    dbContext.Entry(transformador).Reload();

                                                    operacionNodoPrimitivaParametroNew.idTransformador = transformador.id;
                                                }
                                                else
                                                {
                                                    // No value was sent, so the new parameter has no
                                                    // transformer.
                                                    operacionNodoPrimitivaParametroNew.idTransformador = null;
                                                }

                                                // The parameter is added only after its transformer
                                                // exists, so any idTransformador it carries already
                                                // refers to a stored row.
                                                dbContext.operaciones_nodos_primitivas_parametros.Add(operacionNodoPrimitivaParametroNew);
                                                dbContext.SaveChanges();
                                            }

                                            else
                                            {
                                                //Actualizar campos
                                                operacionNodoPrimitivaParametro.idOperacionNodo = nodoFinal.id;
                                                operacionNodoPrimitivaParametro.idPrimitivaParametro = field.idParametro;
                                                // The new stamp keeps this parameter from being
                                                // swept. Three cases settle its transformer: none
                                                // stored yet, stored and found, or a stored id that
                                                // no longer finds a row.
                                                operacionNodoPrimitivaParametro.fechaModificacion = momentoOperacion;
                                                operacionNodoPrimitivaParametro.fechaEliminacion = null;

                                                //2.a Save o delete transformador
                                                if (operacionNodoPrimitivaParametro.idTransformador == null)
                                                {
                                                    //Aun no existe
                                                    //Guardar
                                                    if (field.value != null)
                                                    {
                                                        // No transformer is linked yet and a value was sent.
                                                        // One is created, then the parameter is pointed at
                                                        // it and saved again.
                                                        Transformador transformador = new Transformador()
                                                        {
                                                            formula = field.value.formula,
                                                            idOperacion = idOperacion,
                                                            tipoTransformacion = field.value.tipoTransformacion,
                                                            valorDestino = field.value.valorDestino,
                                                            valorOrigen = field.value.valorOrigen,

                                                            fechaModificacion = momentoOperacion,
                                                            fechaCreacion = momentoOperacion,
                                                            fechaEliminacion = null
                                                        };
                                                        dbContext.operaciones_transformadores.Add(transformador);
                                                        dbContext.SaveChanges();
                                                        dbContext.Entry(transformador).Reload();

                                                        operacionNodoPrimitivaParametro.idTransformador = transformador.id;
                                                        dbContext.Entry(operacionNodoPrimitivaParametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                        dbContext.SaveChanges();
                                                    }
                                                    else
                                                    {
                                                        //Nada que guardar, update
                                                        dbContext.Entry(operacionNodoPrimitivaParametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                        // There is nothing to link, but the parameter is
                                                        // still saved so that its new stamp and
                                                        // idPrimitivaParametro are written.
                                                        dbContext.SaveChanges();
                                                    }
                                                }
                                                else
                                                {
                                                    // Loads the transformer the parameter currently
                                                    // points at.
                                                    Transformador transformador = dbContext.operaciones_transformadores.FirstOrDefault(ot => ot.id.Equals(operacionNodoPrimitivaParametro.idTransformador));
                                                    if (transformador != null)
                                                    {
                                                        //Ya existia
                                                        //Guardar
                                                        if (field.value != null)
                                                        {
                                                            // A value was sent, so the same transformer row is
                                                            // overwritten in place and restamped. It keeps its
                                                            // id and its idOperacion.
                                                            transformador.formula = field.value.formula;
                                                            transformador.tipoTransformacion = field.value.tipoTransformacion;
                                                            transformador.valorDestino = field.value.valorDestino;
                                                            transformador.valorOrigen = field.value.valorOrigen;

                                                            transformador.fechaModificacion = momentoOperacion;
                                                            transformador.fechaEliminacion = null;

                                                            // The parameter is saved first and then the
                                                            // transformer, and both end up carrying the request
                                                            // stamp.
                                                            dbContext.Entry(operacionNodoPrimitivaParametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                            dbContext.SaveChanges();

                                                            dbContext.Entry(transformador).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                            dbContext.SaveChanges();
                                                        }
                                                        else
                                                        {
                                                            //Borrar
                                                            operacionNodoPrimitivaParametro.idTransformador = null;
                                                            // The reference is cleared and saved before the
                                                            // transformer is removed, so the parameter never
                                                            // points at a deleted row.
                                                            dbContext.Entry(operacionNodoPrimitivaParametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                            dbContext.SaveChanges();

                                                            dbContext.operaciones_transformadores.Remove(transformador);
                                                            dbContext.SaveChanges();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The stored id found no transformer, so the
                                                        // dangling reference is cleared and the parameter
                                                        // saved with its new stamp.
                                                        operacionNodoPrimitivaParametro.idTransformador = null;
                                                        dbContext.Entry(operacionNodoPrimitivaParametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                        dbContext.SaveChanges();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if(nodeBasic.data.tipoNodoFuncional == "UI")
                                {
                                    // UI nodes follow the same steps as PRIMITIVA nodes, but
                                    // against template parameter rows and idTemplateParametro.
                                    // With fields null, every existing template parameter of the
                                    // node is swept.
                                    if (nodeBasic.data.fields != null)
                                    {
                                        foreach (var field in nodeBasic.data.fields)
                                        {
                                            //Buscar si existe
                                            OperacionNodoTemplateParametro operacionNodoTemplateParametro = dbContext.operaciones_nodos_templates_parametros.FirstOrDefault(onpp => onpp.idOperacionNodo.Equals(nodoFinal.id) && onpp.id.Equals(field.id));
                                            if (operacionNodoTemplateParametro == null)
                                            {
                                                // New template parameter; it gets a transformer only
                                                // when field.value is set.
                                                OperacionNodoTemplateParametro operacionNodoTemplateParametroNew = new OperacionNodoTemplateParametro()
                                                {
                                                    idOperacionNodo = nodoFinal.id,
                                                    idTemplateParametro = field.idParametro,
                                                    fechaCreacion = momentoOperacion,
                                                    fechaModificacion = momentoOperacion,
                                                    fechaEliminacion = null
                                                };

                                                //2.a Save transformador
                                                if (field.value != null)
                                                {
                                                    Transformador transformador = new Transformador()
                                                    {
                                                        formula = field.value.formula,
                                                        idOperacion = idOperacion,
                                                        tipoTransformacion = field.value.tipoTransformacion,
                                                        valorDestino = field.value.valorDestino,
                                                        valorOrigen = field.value.valorOrigen,

                                                        fechaModificacion = momentoOperacion,
                                                        fechaCreacion = momentoOperacion,
                                                        fechaEliminacion = null
                                                    };
                                                    dbContext.operaciones_transformadores.Add(transformador);
                                                    dbContext.SaveChanges();
                                                    dbContext.Entry(transformador).Reload();

                                                    // The stored key of the new transformer links it to
                                                    // the template parameter before that parameter is
                                                    // inserted.
                                                    operacionNodoTemplateParametroNew.idTransformador = transformador.id;
                                                }
                                                else
                                                {
                                                    operacionNodoTemplateParametroNew.idTransformador = null;
                                                }

                                                dbContext.operaciones_nodos_templates_parametros.Add(operacionNodoTemplateParametroNew);
                                                dbContext.SaveChanges();
                                            }

                                            else
                                            {
                                                //Actualizar campos
                                                operacionNodoTemplateParametro.idOperacionNodo = nodoFinal.id;
                                                operacionNodoTemplateParametro.idTemplateParametro = field.idParametro;
                                                // Restamped so that the sweep keeps this template
                                                // parameter.
                                                operacionNodoTemplateParametro.fechaModificacion = momentoOperacion;
                                                operacionNodoTemplateParametro.fechaEliminacion = null;

                                                //2.a Save o delete transformador
                                                if (operacionNodoTemplateParametro.idTransformador == null)
                                                {
                                                    //Aun no existe
                                                    //Guardar
                                                    if (field.value != null)
                                                    {
                                                        Transformador transformador = new Transformador()
                                                        {
                                                            formula = field.value.formula,
                                                            idOperacion = idOperacion,
                                                            tipoTransformacion = field.value.tipoTransformacion,
                                                            valorDestino = field.value.valorDestino,
                                                            valorOrigen = field.value.valorOrigen,

                                                            fechaModificacion = momentoOperacion,
                                                            fechaCreacion = momentoOperacion,
                                                            fechaEliminacion = null
                                                        };
                                                        dbContext.operaciones_transformadores.Add(transformador);
                                                        dbContext.SaveChanges();
                                                        dbContext.Entry(transformador).Reload();

                                                        // The new transformer's id is linked, and the
                                                        // existing template parameter is saved again with
                                                        // it.
                                                        operacionNodoTemplateParametro.idTransformador = transformador.id;
                                                        dbContext.Entry(operacionNodoTemplateParametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                        dbContext.SaveChanges();
                                                    }
                                                    else
                                                    {
                                                        //Nada que guardar, update
                                                        dbContext.Entry(operacionNodoTemplateParametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                        // Saved even without a transformer, so that the
                                                        // restamp reaches the database.
                                                        dbContext.SaveChanges();
                                                    }
                                                }
                                                else
                                                {
                                                    Transformador transformador = dbContext.operaciones_transformadores.FirstOrDefault(ot => ot.id.Equals(operacionNodoTemplateParametro.idTransformador));
                                                    // A stored id that finds no row falls through to
                                                    // clearing the reference in the else branch.
                                                    if (transformador != null)
                                                    {
                                                        //Ya existia
                                                        //Guardar
                                                        if (field.value != null)
                                                        {
                                                            transformador.formula = field.value.formula;
                                                            transformador.tipoTransformacion = field.value.tipoTransformacion;
                                                            transformador.valorDestino = field.value.valorDestino;
                                                            transformador.valorOrigen = field.value.valorOrigen;

                                                            transformador.fechaModificacion = momentoOperacion;
                                                            transformador.fechaEliminacion = null;

                                                            dbContext.Entry(operacionNodoTemplateParametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                            dbContext.SaveChanges();

                                                            dbContext.Entry(transformador).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                            dbContext.SaveChanges();
                                                        }
                                                        else
                                                        {
                                                            //Borrar
                                                            operacionNodoTemplateParametro.idTransformador = null;
                                                            // Same order as for primitive parameters: unlink and
                                                            // save first, then remove the transformer.
                                                            dbContext.Entry(operacionNodoTemplateParametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                            dbContext.SaveChanges();

                                                            dbContext.operaciones_transformadores.Remove(transformador);
                                                            dbContext.SaveChanges();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        operacionNodoTemplateParametro.idTransformador = null;
                                                        dbContext.Entry(operacionNodoTemplateParametro).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                        dbContext.SaveChanges();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

        
                                // A node whose tipoNodoFuncional is neither PRIMITIVA nor UI
                                // reaches here with no parameter row restamped, so the sweep
                                // deletes all of its parameters. In the same way, a PRIMITIVA node
                                // loses any template parameters, and a UI node loses any primitive
                                // parameters.
                                break;

                            // Edges name their ends by node guid. Both ends are resolved against
                            // rows in the database, including nodes inserted earlier in this same
                            // request.
                            case "EdgeButton":

                                ConexionBasic conexionBasic = JsonConvert.DeserializeObject<ConexionBasic>(model[iContador].ToString());

                                OperacionNodo operacionNodoOrigen = dbContext.operaciones_nodos.FirstOrDefault(on => on.guid.Equals(conexionBasic.source));
                                OperacionNodo operacionNodoDestino = dbContext.operaciones_nodos.FirstOrDefault(on => on.guid.Equals(conexionBasic.target));

                                // If either end is not found, for example because that node
                                // appears later in the array or not at all, the edge is skipped.
                                // An existing connection with this guid then keeps its old stamp
                                // and is deleted by the sweep.
                                if (operacionNodoOrigen != null && operacionNodoDestino != null)
                                {
                                    //1. Save conexion
                                    OperacionConexion conexion = dbContext.operaciones_conexiones.FirstOrDefault(n => n.guid.Equals(conexionBasic.id));
                                    // The lookup above matches by guid alone: an unknown guid
                                    // inserts a connection, and a known one updates it.
                                    if (conexion == null)
                                    {
                                        // idTransformador starts as null and is set only when a
                                        // condition is sent.
                                        OperacionConexion operacionConexionNew = new OperacionConexion()
                                        {
                                            idOperacion = idOperacion,
                                            etiqueta = conexionBasic.data.etiqueta,
                                            idOperacionNodoOrigen = operacionNodoOrigen.id,
                                            idOperacionNodoDestino = operacionNodoDestino.id,
                                            tipoConexion = conexionBasic.data.tipoConexion,
                                            guid = conexionBasic.id,
                                            idTransformador = null,
                                            fechaCreacion = momentoOperacion,
                                            fechaModificacion = momentoOperacion,
                                            fechaEliminacion = null
                                        };

                                        if(conexionBasic.data.condicion != null)
                                        {
                                            // A condition is stored as a transformer with only
                                            // formula and tipoTransformacion set; valorOrigen and
                                            // valorDestino stay null.
                                            Transformador transformador = new Transformador()
                                            {
                                                formula = conexionBasic.data.condicion.formula,
                                                idOperacion = idOperacion,
                                                tipoTransformacion = conexionBasic.data.condicion.tipoTransformacion,
                                                valorDestino = null,
                                                valorOrigen = null,

                                                fechaModificacion = momentoOperacion,
                                                fechaCreacion = momentoOperacion,
                                                fechaEliminacion = null
                                            };
                                            dbContext.operaciones_transformadores.Add(transformador);
                                            dbContext.SaveChanges();
                                            // Reloaded so the transformer's stored id can be
                                            // placed on the connection before the connection is
                                            // inserted.
                                            dbContext.Entry(transformador).Reload();

                                            operacionConexionNew.idTransformador = transformador.id;

                                            dbContext.operaciones_conexiones.Add(operacionConexionNew);
                                            dbContext.SaveChanges();
                                        }
                                        else
                                        {
                                            operacionConexionNew.idTransformador = null;

                                            dbContext.operaciones_conexiones.Add(operacionConexionNew);
                                            dbContext.SaveChanges();
                                        }
                                    }

                                    else
                                    {
                                        //Se actualizan campos
                                        conexion.etiqueta = conexionBasic.data.etiqueta;
                                        // Source and target are resolved again from the current
                                        // guids, so an edge rewired in the client changes its node
                                        // ids here.
                                        conexion.idOperacionNodoOrigen = operacionNodoOrigen.id;
                                        conexion.idOperacionNodoDestino = operacionNodoDestino.id;
                                        conexion.tipoConexion = conexionBasic.data.tipoConexion;
                                        conexion.fechaModificacion = momentoOperacion;
                                        // The restamp keeps this connection out of the sweep.
                                        conexion.fechaEliminacion = null;

                                        //2. Save transformdor
                                        if(conexionBasic.data.condicion != null)
                                        {
                                            // A condition was sent and none is linked yet, so one
                                            // is created and linked.
                                            if(conexion.idTransformador == null)
                                            {
                                                Transformador transformador = new Transformador()
                                                {
                                                    formula = conexionBasic.data.condicion.formula,
                                                    idOperacion = idOperacion,
                                                    tipoTransformacion = conexionBasic.data.condicion.tipoTransformacion,
                                                    valorDestino = null,
                                                    valorOrigen = null,

                                                    fechaModificacion = momentoOperacion,
                                                    fechaCreacion = momentoOperacion,
                                                    fechaEliminacion = null
                                                };
                                                dbContext.operaciones_transformadores.Add(transformador);
                                                dbContext.SaveChanges();
                                                dbContext.Entry(transformador).Reload();

                                                // The new id is linked, and one save writes the
                                                // connection with its updated fields and stamp.
                                                conexion.idTransformador = transformador.id;
                                                dbContext.Entry(conexion).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                dbContext.SaveChanges();
                                            }
                                            else
                                            {
                                                // A condition was sent and one is already linked, so
                                                // it is loaded and overwritten in place.
                                                Transformador transformador = dbContext.operaciones_transformadores.FirstOrDefault(ot => ot.id.Equals(conexion.idTransformador));
                                                if(transformador != null)
                                                {
                                                    
                                                    if (conexionBasic.data.condicion != null)
                                                    {
                                                        // valorOrigen and valorDestino are reset to null,
                                                        // matching how conditions are created.
                                                        transformador.formula = conexionBasic.data.condicion.formula;
                                                        transformador.tipoTransformacion = conexionBasic.data.condicion.tipoTransformacion;
                                                        transformador.valorDestino = null;
                                                        transformador.valorOrigen = null;

                                                        transformador.fechaModificacion = momentoOperacion;
                                                        transformador.fechaEliminacion = null;

                                                        // The connection is saved first and then the
                                                        // transformer, both with the request stamp.
                                                        dbContext.Entry(conexion).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                        dbContext.SaveChanges();

                                                        dbContext.Entry(transformador).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                        dbContext.SaveChanges();
                                                    }
                                                    else
                                                    {
                                                        //Borrar
                                                        conexion.idTransformador = null;
                                                        dbContext.Entry(conexion).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                        dbContext.SaveChanges();

                                                        dbContext.operaciones_transformadores.Remove(transformador);
                                                        dbContext.SaveChanges();
                                                    }

                                                    
                                                }
                                                else
                                                {
                                                    // The linked id finds no transformer, so the
                                                    // reference is dropped and the connection saved.
                                                    conexion.idTransformador = null;
                                                    dbContext.Entry(conexion).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                    dbContext.SaveChanges();
                                                }

                                            }
                                        }
                                        else
                                        {
                                            // No condition was sent. A linked transformer is
                                            // unlinked first and then deleted.
                                            if(conexion.idTransformador != null)
                                            {
                                                // The id is copied before it is cleared on the
                                                // connection, because it is still needed to look up
                                                // the transformer after the save.
                                                int? transformadorId = conexion.idTransformador;
                                                conexion.idTransformador = null;
                                                dbContext.Entry(conexion).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                dbContext.SaveChanges();

                                                Transformador transformador = dbContext.operaciones_transformadores.FirstOrDefault(ot => ot.id.Equals(transformadorId));
                                                dbContext.operaciones_transformadores.Remove(transformador);
                                                dbContext.SaveChanges();

                                            }
                                            else
                                            {
                                                // Nothing is linked, but the connection is still
                                                // saved so that its other fields and stamp are
                                                // written.
                                                conexion.idTransformador = null;
                                                dbContext.Entry(conexion).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                                dbContext.SaveChanges();
                                            }

                                        }

                                       
                                    }
                                }
                                break;
                        }
                    }

                    //Lo demas marcar como borrado

                    //Eliminar
                    List<OperacionNodo> operacionNodoA = dbContext.operaciones_nodos.Where(on => on.idOperacion.Equals(idOperacion)).ToList();
                        // Walks every node of the operation, including nodes about to be deleted,
                        // and removes their primitive and template parameters that did not get
                        // this request's stamp. Parameters go first because they reference nodes
                        // and transformers that are deleted further down.
                        foreach (OperacionNodo nodoA in operacionNodoA)
                        {
                        //Primitivas
                            List<OperacionNodoPrimitivaParametro> operacionNodoPrimitivaParametroListA = dbContext.operaciones_nodos_primitivas_parametros.Where(opp => opp.idOperacionNodo.Equals(nodoA.id) && !opp.fechaModificacion.Equals(momentoOperacion)).ToList();
                            // The Count check only avoids a SaveChanges with nothing to write.
                            if(operacionNodoPrimitivaParametroListA.Count > 0)
                            {
                                dbContext.operaciones_nodos_primitivas_parametros.RemoveRange(operacionNodoPrimitivaParametroListA);
                                dbContext.SaveChanges();
                            }

                            List<OperacionNodoTemplateParametro> operacionNodoTemplateParametroListA = dbContext.operaciones_nodos_templates_parametros.Where(opp => opp.idOperacionNodo.Equals(nodoA.id) && !opp.fechaModificacion.Equals(momentoOperacion)).ToList();
                            if (operacionNodoTemplateParametroListA.Count > 0)
                            {
                                dbContext.operaciones_nodos_templates_parametros.RemoveRange(operacionNodoTemplateParametroListA);
                                dbContext.SaveChanges();
                            }
                        }

                    //Conexiones
                    List<OperacionConexion> operacionConexionA = dbContext.operaciones_conexiones.Where(oc => oc.idOperacion.Equals(idOperacion) && !oc.fechaModificacion.Equals(momentoOperacion)).ToList();
                    // Connections of the operation that were not restamped are removed before the
                    // nodes they join.
                    if(operacionConexionA.Count > 0)
                    {
                        dbContext.operaciones_conexiones.RemoveRange(operacionConexionA);
                        dbContext.SaveChanges();
                    }

                    // Nodes of the operation that were not restamped: those missing from the array
                    // and those of a type no case handles.
                    List<OperacionNodo> operacionNodoListA = dbContext.operaciones_nodos.Where(on => on.idOperacion.Equals(idOperacion) && !on.fechaModificacion.Equals(momentoOperacion)).ToList();
                    if(operacionNodoListA.Count > 0)
                    {
                        dbContext.operaciones_nodos.RemoveRange(operacionNodoListA);
                        dbContext.SaveChanges();
                    }

                    //Borrar trasnformadores que no se utilizan
                    List<Transformador> transformadorListA = dbContext.operaciones_transformadores.Where(ot => ot.idOperacion.Equals(idOperacion) && !ot.fechaModificacion.Equals(momentoOperacion)).ToList();
                    // Transformers go last. Every transformer of the operation that was not
                    // restamped is removed, which covers those belonging to parameters and
                    // connections deleted above. This call has no Count check; on an empty list it
                    // removes nothing.
                    dbContext.operaciones_transformadores.RemoveRange(transformadorListA);
                    dbContext.SaveChanges();
                    // Commit comes only after the sweep, so all inserts, updates and deletions
                    // become visible together.
                    transaccion.Commit();

                    // The response body is this fixed status text; no ids of the saved rows are
                    // returned.
                    string respuesta = "{\"status\":\"updated\"}";
                    return Ok(respuesta);

                }
                catch (Exception ee)
                {
                    // Any exception, whether from parsing, a null lookup result or the database,
                    // becomes a 400 with code OPERACIONES-00 and the exception message. The
                    // uncommitted transaction is rolled back when it is disposed on leaving the
                    // try block.
                    return BadRequest(new ErrorResult() { ErrorCode = "OPERACIONES-00", ErrorMessage = ee.Message });
                }
        }
    }
}
