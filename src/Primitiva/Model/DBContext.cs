/*
 * Defines the Entity Framework Core context and its entities. These cover roles and users;
 * operations with their nodes, connections, node parameter links, transformers, parameters and
 * monitors; and the catalogue tables of primitives, templates, node types and data types. By EF
 * Core convention, each DbSet property name is the table it maps to, so renaming one changes the
 * table that is queried. OnModelCreating adds guid alternate keys to operations, nodes and
 * connections. Every entity in this file offers a shallow Clone built on MemberwiseClone.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;

namespace Primitiva.Model
{
    public class DBContext : DbContext
    {
        /// <summary>
        /// The provider and connection settings come from the options passed in; the context itself
        /// configures neither.
        /// </summary>
        public DBContext(DbContextOptions<DBContext> options) : base(options) { }
        public DbSet<Rol> roles { get; set; }
        public DbSet<Usuarios> usuarios { get; set; }

        public DbSet<Operacion> operaciones { get; set; }
        public DbSet<OperacionNodo> operaciones_nodos { get; set; }
        public DbSet<OperacionConexion> operaciones_conexiones { get; set; }
        public DbSet<OperacionNodoPrimitivaParametro> operaciones_nodos_primitivas_parametros { get; set; }
        public DbSet<OperacionNodoTemplateParametro> operaciones_nodos_templates_parametros { get; set; }
        public DbSet<Transformador> operaciones_transformadores { get; set; }
        public DbSet<OperacionParametro> operaciones_parametros { get; set; }
        public DbSet<OperacionMonitor> operaciones_monitores { get; set; }

        /// <summary>
        /// The catalogue tables read by the node-type endpoint. In them, a null fechaEliminacion
        /// marks a row as active.
        /// </summary>
        public DbSet<Primitiva> general_primitivas { get; set; }
        public DbSet<PrimitivaParametro> general_primitivas_parametros { get; set; }
        public DbSet<Template> general_templates { get; set; }
        public DbSet<TemplateParametro> general_templates_parametros { get; set; }

        public DbSet<TipoNodo> general_tiposnodos { get; set; }
        public DbSet<TipoNodoItem> general_tiposnodos_items { get; set; }
        public DbSet<TipoDato> general_tiposdatos { get; set; }
        public DbSet<TipoVariable> general_tiposvariables { get; set; }

        /// <summary>
        /// Base configuration runs first; the calls below only add keys on top of it.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // An alternate key makes guid unique and required, and lets it be the target of a
            // relationship. EF Core rejects changes to it once the entity is tracked, so guid must
            // be set before the first save.
            modelBuilder.Entity<Operacion>().HasAlternateKey(o => new { o.guid });
            modelBuilder.Entity<OperacionNodo>().HasAlternateKey(o => new { o.guid });
            modelBuilder.Entity<OperacionConexion>().HasAlternateKey(o => new { o.guid });
        }
    }

    /// <summary>
    /// An operation. Its dates are DateTime with a nullable fechaEliminacion, while connections,
    /// nodes and node parameter links store their dates as strings. Date comparisons and null
    /// checks therefore differ between these entities.
    /// </summary>
    [System.Serializable]
    public class Operacion : ICloneable
    {
        [Key]public int id { get; set; }
        public string guid { get; set; }
        public int? idProducto { get; set; }
        public string tipoOperacion { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public string imagen { get; set; }
        public int orden { get; set; }
        /// <summary>
        /// Stored as an unsigned integer, unlike Rol.activo, which is an int.
        /// </summary>
        public ulong activa { get; set; }
        public DateTime fechaCreacion { get; set; }
        public DateTime fechaModificacion { get; set; }
        public DateTime? fechaEliminacion { get; set; }

        /// <summary>
        /// Every property is a value type or a string, so the shallow copy shares no changeable
        /// state with the source. It does keep the same id and guid.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [System.Serializable]
    public class OperacionConexion : ICloneable
    {
        [Key] public int id { get; set; }
        public string guid { get; set; }
        public int idOperacion { get; set; }
        public string etiqueta { get; set; }
        /// <summary>
        /// The two ends of the connection are int ids, not guids.
        /// </summary>
        public int idOperacionNodoOrigen { get; set; }
        public int idOperacionNodoDestino { get; set; }
        public string tipoConexion { get; set; }
        public int? idTransformador { get; set; }
        /// <summary>
        /// Dates here are strings, so a null fechaEliminacion and an empty one are different
        /// values.
        /// </summary>
        public string fechaCreacion { get; set; }
        public string fechaModificacion { get; set; }
        public string fechaEliminacion { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [System.Serializable]
    public class OperacionMonitor : ICloneable
    {
        [Key]
        public int id { get; set; }
        public int idOperacion { get; set; }
        public string monitor { get; set; }
        public int idPrimitiva { get; set; }
        public int frecuenciaMilisegundos { get; set; }
        public DateTime fechaCreacion { get; set; }
        public DateTime fechaModificacion { get; set; }
        public DateTime? fechaEliminacion { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [System.Serializable]
    public class OperacionNodo : ICloneable
    {
        [Key]public int id { get; set; }
        public string guid { get; set; }
        public int idOperacion { get; set; }
        /// <summary>
        /// Points to a catalogue item. idPrimitiva, idTemplate and transitorio below use the same
        /// names as the per-item fields that the catalogue endpoint returns, which defaults them to
        /// null, null and 0.
        /// </summary>
        public int idTipoNodoItem { get; set; }
        public float posicionX { get; set; }
        public float posicionY { get; set; }
        public string nombre { get; set; }
        public string contenido { get; set; }
        public int? idPrimitiva { get; set; }
        public int? idTemplate { get; set; }
        /// <summary>
        /// Nullable here, although the catalogue endpoint always sends 0 for it.
        /// </summary>
        public int? transitorio { get; set; }
        public string anotacion { get; set; }
        public string campoIteracion { get; set; }
        public string script { get; set; }
        public int? idOperacionDestino { get; set; }
        public string fechaCreacion { get; set; }
        public string fechaModificacion { get; set; }
        public string fechaEliminacion { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [System.Serializable]
    public class OperacionNodoPrimitivaParametro : ICloneable
    {
        [Key]
        public int id { get; set; }
        /// <summary>
        /// Links one operation node to one primitive parameter. The transformer is optional.
        /// </summary>
        public int idOperacionNodo { get; set; }
        public int idPrimitivaParametro { get; set; }
        public int? idTransformador { get; set; }
        public string fechaCreacion { get; set; }
        public string fechaModificacion { get; set; }
        public string fechaEliminacion { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [System.Serializable]
    public class OperacionNodoTemplateParametro : ICloneable
    {
        [Key]
        public int id { get; set; }
        /// <summary>
        /// The same kind of link as OperacionNodoPrimitivaParametro, but to a template parameter.
        /// </summary>
        public int idOperacionNodo { get; set; }
        public int idTemplateParametro { get; set; }
        public int? idTransformador { get; set; }
        public string fechaCreacion { get; set; }
        public string fechaModificacion { get; set; }
        public string fechaEliminacion { get; set; }
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [System.Serializable]
    public class OperacionParametro : ICloneable
    {
        [Key]
        public int id { get; set; }
        public int idOperacion { get; set; }
        public string nombre { get; set; }
        /// <summary>
        /// The parameter's type is given by a data-type id; its value is kept as a string.
        /// </summary>
        public int idTipoDato { get; set; }
        public string valor { get; set; }
        public DateTime fechaCreacion { get; set; }
        public DateTime fechaModificacion { get; set; }
        public DateTime? fechaEliminacion { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [System.Serializable]
    public class Primitiva : ICloneable
    {
        [Key] public int id { get; set; }
        public string nombre { get; set; }
        public string titulo { get; set; }
        public string descripcion { get; set; }
        public string metodo { get; set; }
        public string url { get; set; }
        public string accionPrimitivaDO { get; set; }
        public string accionPrimitivaUNDO { get; set; }
        public string templateBodyJson { get; set; }
        public string templateBodyJsonOutput { get; set; }
        /// <summary>
        /// The wait time is required, while the retry count and the wait between retries are both
        /// optional.
        /// </summary>
        public int tiempoEsperaMilisegundos { get; set; }
        public int? reintentos { get; set; }
        public int? tiempoEsperaReintentos { get; set; }
        public string condicionRespuesta { get; set; }
        public DateTime fechaCreacion { get; set; }
        public DateTime fechaModificacion { get; set; }
        public DateTime? fechaEliminacion { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [System.Serializable]
    public class PrimitivaParametro : ICloneable
    {
        [Key] public int id { get; set; }
        public int idPrimitiva { get; set; }
        public int? idParametroContenedor { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public int idTipoDato { get; set; }
        /// <summary>
        /// The catalogue endpoint shows a parameter as an editor field only when this is "INPUT"
        /// and fechaEliminacion is null.
        /// </summary>
        public string tipoParametro { get; set; }
        public string valor { get; set; }
        public DateTime fechaCreacion { get; set; }
        public DateTime fechaModificacion { get; set; }
        public DateTime? fechaEliminacion { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    [System.Serializable]
    public class Rol : ICloneable
    {
        [Key] public int id { get; set; }
        public string nombre { get; set; }
        public string imagen { get; set; }
        public string tipoAutorizacion { get; set; }
        public int activo { get; set; }
        public DateTime fechaCreacion { get; set; }
        public DateTime fechaModificacion { get; set; }
        public DateTime? fechaEliminacion { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
