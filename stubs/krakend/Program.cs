// Stand-in for the KrakenD API gateway and the parameter services behind it, which are not part
// of this project. It answers the one route that ReplaceParametros calls:
//   GET {tabla}/{id}/parametros/get/{nombre}  ->  {"value":{"tipoDato":"...","valor":"..."}}
// tabla operaciones reads operaciones_parametros from the project's database; productos and
// sistema read parametros.json beside this file. A name it does not hold answers 404.
using System.Text.Json;
using MySqlConnector;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var connectionString = app.Configuration.GetConnectionString("Database");
var archivo = JsonDocument.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "parametros.json")));

app.MapGet("/{tabla}/{id}/parametros/get/{nombre}", async (string tabla, string id, string nombre) =>
{
    if (tabla == "operaciones")
    {
        await using var connection = new MySqlConnection(connectionString);
        await connection.OpenAsync();
        using var command = new MySqlCommand(
            "SELECT td.nombre, op.valor FROM operaciones_parametros op JOIN general_tiposdatos td ON td.id = op.idTipoDato " +
            "WHERE op.idOperacion = @idOperacion AND op.nombre = @nombre AND op.fechaEliminacion IS NULL ORDER BY op.id DESC LIMIT 1", connection);
        command.Parameters.AddWithValue("@idOperacion", int.TryParse(id, out var idOperacion) ? idOperacion : -1);
        command.Parameters.AddWithValue("@nombre", nombre);
        await using var reader = await command.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            return Results.Json(new { value = new { tipoDato = reader.GetString(0), valor = reader.IsDBNull(1) ? null : reader.GetString(1) } });
        }
    }
    else if (archivo.RootElement.TryGetProperty(tabla, out var porTabla) && porTabla.TryGetProperty(id, out var porId))
    {
        foreach (var parametro in porId.EnumerateObject())
        {
            if (string.Equals(parametro.Name, nombre, StringComparison.OrdinalIgnoreCase))
            {
                return Results.Json(new { value = parametro.Value });
            }
        }
    }
    return Results.NotFound();
});

app.Run();
