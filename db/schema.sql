-- Schema of the primitiva database: one table per DbSet of Primitiva.Model.DBContext that the
-- services use, and the catalogue rows that the code names by a fixed id or value.
-- It can run again on an existing database.

CREATE TABLE IF NOT EXISTS operaciones (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  guid VARCHAR(64) NOT NULL UNIQUE,
  idProducto INT NULL,
  tipoOperacion VARCHAR(255) NULL,
  nombre VARCHAR(255) NULL,
  descripcion TEXT NULL,
  imagen TEXT NULL,
  orden INT NOT NULL DEFAULT 0,
  activa BIGINT UNSIGNED NOT NULL DEFAULT 0,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS operaciones_nodos (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  guid VARCHAR(64) NOT NULL UNIQUE,
  idOperacion INT NOT NULL,
  idTipoNodoItem INT NOT NULL,
  posicionX FLOAT NOT NULL,
  posicionY FLOAT NOT NULL,
  nombre VARCHAR(255) NULL,
  contenido TEXT NULL,
  idPrimitiva INT NULL,
  idTemplate INT NULL,
  transitorio INT NULL,
  anotacion TEXT NULL,
  campoIteracion VARCHAR(255) NULL,
  script TEXT NULL,
  idOperacionDestino INT NULL,
  fechaCreacion VARCHAR(19) NULL,
  fechaModificacion VARCHAR(19) NULL,
  fechaEliminacion VARCHAR(19) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS operaciones_conexiones (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  guid VARCHAR(64) NOT NULL UNIQUE,
  idOperacion INT NOT NULL,
  etiqueta VARCHAR(255) NULL,
  idOperacionNodoOrigen INT NOT NULL,
  idOperacionNodoDestino INT NOT NULL,
  tipoConexion VARCHAR(255) NULL,
  idTransformador INT NULL,
  fechaCreacion VARCHAR(19) NULL,
  fechaModificacion VARCHAR(19) NULL,
  fechaEliminacion VARCHAR(19) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS operaciones_nodos_primitivas_parametros (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idOperacionNodo INT NOT NULL,
  idPrimitivaParametro INT NOT NULL,
  idTransformador INT NULL,
  fechaCreacion VARCHAR(19) NULL,
  fechaModificacion VARCHAR(19) NULL,
  fechaEliminacion VARCHAR(19) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS operaciones_nodos_templates_parametros (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idOperacionNodo INT NOT NULL,
  idTemplateParametro INT NOT NULL,
  idTransformador INT NULL,
  fechaCreacion VARCHAR(19) NULL,
  fechaModificacion VARCHAR(19) NULL,
  fechaEliminacion VARCHAR(19) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS operaciones_transformadores (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idOperacion INT NOT NULL,
  tipoTransformacion VARCHAR(255) NULL,
  valorOrigen TEXT NULL,
  valorDestino TEXT NULL,
  formula TEXT NULL,
  fechaCreacion VARCHAR(19) NULL,
  fechaModificacion VARCHAR(19) NULL,
  fechaEliminacion VARCHAR(19) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS operaciones_parametros (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idOperacion INT NOT NULL,
  nombre VARCHAR(255) NULL,
  idTipoDato INT NOT NULL,
  valor TEXT NULL,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS operaciones_monitores (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idOperacion INT NOT NULL,
  monitor TEXT NULL,
  idPrimitiva INT NOT NULL,
  frecuenciaMilisegundos INT NOT NULL,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS general_primitivas (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(255) NULL,
  titulo VARCHAR(255) NULL,
  descripcion TEXT NULL,
  metodo VARCHAR(32) NULL,
  url TEXT NULL,
  accionPrimitivaDO VARCHAR(255) NULL,
  accionPrimitivaUNDO VARCHAR(255) NULL,
  templateBodyJson TEXT NULL,
  templateBodyJsonOutput TEXT NULL,
  tiempoEsperaMilisegundos INT NOT NULL,
  reintentos INT NULL,
  tiempoEsperaReintentos INT NULL,
  condicionRespuesta TEXT NULL,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS general_primitivas_parametros (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idPrimitiva INT NOT NULL,
  idParametroContenedor INT NULL,
  nombre VARCHAR(255) NULL,
  descripcion TEXT NULL,
  idTipoDato INT NOT NULL,
  tipoParametro VARCHAR(32) NULL,
  valor TEXT NULL,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS general_templates (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idTemplateOriginal INT NULL,
  titulo VARCHAR(255) NULL,
  descripcion TEXT NULL,
  nombre VARCHAR(255) NULL,
  template MEDIUMTEXT NULL,
  jsonMock MEDIUMTEXT NULL,
  tipoTemplate VARCHAR(32) NULL,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS general_templates_parametros (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idTemplate INT NOT NULL,
  idParametroContenedor INT NULL,
  nombre VARCHAR(255) NULL,
  descripcion TEXT NULL,
  idTipoDato INT NOT NULL,
  tipoParametro VARCHAR(32) NULL,
  valor TEXT NULL,
  idTemplateRelacionado INT NULL,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS general_tiposnodos (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(255) NULL,
  titulo VARCHAR(255) NULL,
  imagen TEXT NULL,
  tipoNodo VARCHAR(64) NULL,
  tipoNodoFuncional VARCHAR(64) NULL,
  colorFrente VARCHAR(32) NULL,
  colorFondo VARCHAR(32) NULL,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS general_tiposnodos_items (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idTipoNodo INT NOT NULL,
  nombre VARCHAR(255) NULL,
  titulo VARCHAR(255) NULL,
  descripcion TEXT NULL,
  tipoNodo VARCHAR(64) NULL,
  tipoNodoFuncional VARCHAR(64) NULL,
  idPrimitiva INT NULL,
  idTemplate INT NULL,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS general_tiposdatos (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  orden INT NOT NULL DEFAULT 0,
  nombre VARCHAR(255) NULL,
  tipoPrimitivo VARCHAR(64) NULL,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS general_tiposvariables (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(255) NULL,
  prefijo VARCHAR(64) NULL,
  tabla VARCHAR(64) NULL,
  campoSelector VARCHAR(255) NULL,
  fechaCreacion DATETIME(6) NOT NULL,
  fechaModificacion DATETIME(6) NOT NULL,
  fechaEliminacion DATETIME(6) NULL
) DEFAULT CHARSET = utf8mb4;

-- SaveFlow marks its rows with ddMMyyHHmmssfffffff; a database made with VARCHAR(12) is widened.
ALTER TABLE operaciones_nodos MODIFY fechaCreacion VARCHAR(19) NULL, MODIFY fechaModificacion VARCHAR(19) NULL, MODIFY fechaEliminacion VARCHAR(19) NULL;
ALTER TABLE operaciones_conexiones MODIFY fechaCreacion VARCHAR(19) NULL, MODIFY fechaModificacion VARCHAR(19) NULL, MODIFY fechaEliminacion VARCHAR(19) NULL;
ALTER TABLE operaciones_nodos_primitivas_parametros MODIFY fechaCreacion VARCHAR(19) NULL, MODIFY fechaModificacion VARCHAR(19) NULL, MODIFY fechaEliminacion VARCHAR(19) NULL;
ALTER TABLE operaciones_nodos_templates_parametros MODIFY fechaCreacion VARCHAR(19) NULL, MODIFY fechaModificacion VARCHAR(19) NULL, MODIFY fechaEliminacion VARCHAR(19) NULL;
ALTER TABLE operaciones_transformadores MODIFY fechaCreacion VARCHAR(19) NULL, MODIFY fechaModificacion VARCHAR(19) NULL, MODIFY fechaEliminacion VARCHAR(19) NULL;

-- Every parameter that a primitive or a template finds gets idTipoDato = 1; ReplaceParametros
-- switches on TEXTO, LOGICO, FECHA and IMAGEN; TEMPLATE and ARRAY_TEMPLATE are followed into
-- the related template.
INSERT IGNORE INTO general_tiposdatos (id, orden, nombre, tipoPrimitivo, fechaCreacion, fechaModificacion) VALUES
  (1, 1, 'TEXTO', 'STRING', NOW(), NOW()),
  (2, 2, 'LOGICO', 'BOOLEAN', NOW(), NOW()),
  (3, 3, 'FECHA', 'DATE', NOW(), NOW()),
  (4, 4, 'IMAGEN', 'IMAGE', NOW(), NOW()),
  (5, 5, 'TEMPLATE', 'TEMPLATE', NOW(), NOW()),
  (6, 6, 'ARRAY_TEMPLATE', 'ARRAY_TEMPLATE', NOW(), NOW());

-- BusinessLogicPrimitiva/DO_CREATE files a primitive under 1 (GET), 12 (SCRIPT) or 9 (other
-- methods); BusinessLogicTemplate/DO_CREATE files a template under 10. SaveFlow looks up the
-- item whose tipoNodo is NodeStart for every start node.
INSERT IGNORE INTO general_tiposnodos (id, nombre, titulo, tipoNodo, tipoNodoFuncional, colorFrente, colorFondo, fechaCreacion, fechaModificacion) VALUES
  (1, 'GET', 'Consultas', 'NodeBasic', 'PRIMITIVA', '#FFFFFF', '#1565C0', NOW(), NOW()),
  (2, 'INICIO', 'Inicio', 'NodeStart', 'INICIO', '#FFFFFF', '#2E7D32', NOW(), NOW()),
  (9, 'ACCION', 'Acciones', 'NodeBasic', 'PRIMITIVA', '#FFFFFF', '#6A1B9A', NOW(), NOW()),
  (10, 'UI', 'Pantallas', 'NodeUI', 'UI', '#000000', '#FFD54F', NOW(), NOW()),
  (12, 'SCRIPT', 'Scripts', 'NodeProcess', 'PRIMITIVA', '#FFFFFF', '#37474F', NOW(), NOW());

INSERT IGNORE INTO general_tiposnodos_items (id, idTipoNodo, nombre, titulo, descripcion, tipoNodo, tipoNodoFuncional, fechaCreacion, fechaModificacion) VALUES
  (1, 2, 'inicio', 'Inicio', 'Inicio de la operacion', 'NodeStart', 'INICIO', NOW(), NOW());
