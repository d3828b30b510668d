// Stand-in for the app's back-end server (the one behind ApiService, DescargarImagenes and SyncService), an ASP.NET Core
// minimal API bound to 127.0.0.1. It keeps its own data (Store.cs) and does the work of every route the app calls:
// registration, the sample catalogue, device linking, the catalogue downloads, the uploads with their temporary-to-real id
// maps, users, sellers and company data, and the consolidated report by product computed from the uploaded sales.
// Licence answers (device validation, the six module flags) always refuse. The AI route is a plain stand-in
// that answers from the prompt it receives. Options: --urls http://127.0.0.1:PORT (default port 5080), --data FILE.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static Backend.Store;

namespace Backend;

public static class Server
{
    record Fila(int ProductoId, string Descripcion, decimal CantidadTotal, int IdLinea, string LineaDescripcion);

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var db = new Store(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "backend-data.json"));
        var api = app.MapGroup("/api");

        // --- Licence answers: always refused ---
        api.MapGet("/dispositivos/validar/{idDispositivo}", (string idDispositivo) => new { activo = false });

        // --- Registration, sample catalogue, linking ---
        api.MapPost("/Registro/App", (JsonObject r) =>
        {
            lock (db)
            {
                string correo = (string)r["email"], clave = (string)r["claveEmpresa"];
                if (db.T("Empresas").Any(e => Igual(e["correo"], correo))) return Results.Text("Este correo ya está registrado.", statusCode: 409);
                if (db.T("Empresas").Any(e => Igual(e["clave"], clave))) return Results.Text("La clave de empresa ya existe, intenta de nuevo.", statusCode: 409);
                var empresa = db.NuevaEmpresa((string)r["nombreNegocio"], correo, clave, (string)r["password"], (string)r["nombreCliente"]);
                var d = db.Dispositivo(Id(empresa, "idEmpresa"), (string)r["androidId"], (string)r["androidId"]);
                db.Save();
                return Results.Ok(SinLicencia(new JsonObject
                {
                    ["mensaje"] = $"Empresa {(string)empresa["nombreEmpresa"]} registrada.", ["idEmpresa"] = Id(empresa, "idEmpresa"),
                    ["idDispositivo"] = Id(d, "idDispositivo"), ["token"] = (string)d["token"]
                }));
            }
        });
        api.MapPost("/Registro/CatalogoMuestra/{idEmpresa:int}", (int idEmpresa) =>
        {
            lock (db)
            {
                if (!db.T("Empresas").Any(e => Id(e, "idEmpresa") == idEmpresa)) return Results.Text("La empresa no existe.", statusCode: 404);
                if (db.DeEmpresa("Lineas", idEmpresa).Count > 0) return Results.Text("La empresa ya tiene catálogo.", statusCode: 409);
                var (lineas, productos) = db.CatalogoMuestra(idEmpresa);
                db.Save();
                return Results.Text($"Catálogo de muestra creado: {lineas} líneas y {productos} productos.");
            }
        });
        api.MapPost("/Dispositivos/Vincular", (JsonObject r) =>
        {
            lock (db)
            {
                var empresa = db.T("Empresas").FirstOrDefault(e => Igual(e["clave"], (string)r["claveEmpresa"]));
                if (empresa == null) return Results.Text("La clave de empresa no existe.", statusCode: 404);
                var d = db.Dispositivo(Id(empresa, "idEmpresa"), (string)r["androidId"], (string)r["aliasCaja"]);
                db.Save();
                return Results.Ok(SinLicencia(new JsonObject
                {
                    ["idDispositivo"] = Id(d, "idDispositivo"), ["idEmpresa"] = Id(empresa, "idEmpresa"), ["token"] = (string)d["token"]
                }));
            }
        });

        // --- Downloads ---
        api.MapGet("/lineas/catalogo", () => { lock (db) return db.T("ImagenesLineas").ToList(); });
        api.MapGet("/Inventario/Imagenes/{lastId:int}", (int lastId) => { lock (db) return db.T("ImagenesInventario").Where(i => Id(i, "idImagen") > lastId).ToList(); });
        api.MapGet("/Avatares/Nuevos/{lastId:int}", (int lastId) => { lock (db) return db.T("Avatares").Where(a => Id(a, "idAvatar") > lastId).ToList(); });
        foreach (var (ruta, tabla) in new[] { ("/Lineas/SincronizarLight", "Lineas"), ("/Inventario/SincronizarLight", "Productos"), ("/Asociados/Sincronizar", "Clientes"),
                                               ("/Usuarios/Sincronizar", "Usuarios"), ("/Vendedores/Sincronizar", "Vendedores") })
            api.MapGet(ruta + "/{idEmpresa:int}", (int idEmpresa) => { lock (db) return db.DeEmpresa(tabla, idEmpresa); });
        api.MapGet("/Empresa/Sincronizar/{idEmpresa:int}", (int idEmpresa) =>
        {
            lock (db)
            {
                var e = db.DeEmpresa("Empresas", idEmpresa).FirstOrDefault();
                if (e == null) return Results.NotFound();
                var datos = new JsonObject();
                foreach (var campo in new[] { "idEmpresa", "nombreEmpresa", "correo", "status", "logoGrande", "logoPequeño", "logoTicket" }) datos[campo] = e[campo]?.DeepClone();
                return Results.Ok(datos);
            }
        });

        // --- Uploads (the device is known by its token) ---
        JsonObject Sesion(HttpRequest req)
        {
            string token = req.Headers.Authorization.ToString().Replace("Bearer ", "");
            return db.T("Dispositivos").FirstOrDefault(d => token != "" && (string)d["token"] == token);
        }
        // Catalogue rows: a temporary (negative) id gets a real one and goes into the map; a real id replaces its row.
        IResult Catalogo(HttpRequest req, string tabla, string campo, List<JsonObject> filas)
        {
            lock (db)
            {
                var d = Sesion(req);
                if (d == null) return Results.Unauthorized();
                int idEmpresa = Id(d, "idEmpresa");
                var mapa = new List<object>();
                foreach (var fila in filas)
                {
                    int id = Id(fila, campo);
                    if (id <= 0)
                    {
                        fila[campo] = db.NextId(tabla, campo);
                        mapa.Add(new { idTemporal = id, idReal = Id(fila, campo) });
                    }
                    else db.T(tabla).RemoveAll(r => Id(r, campo) == id && Id(r, "idEmpresa") == idEmpresa);
                    fila["idEmpresa"] = idEmpresa;
                    fila["sincronizado"] = true;
                    db.T(tabla).Add(fila);
                }
                db.Save();
                return Results.Ok(mapa);
            }
        }
        // Records of a device (sales, payments, closings, documents): each local id maps to a server id; uploading again replaces.
        IResult Registros(HttpRequest req, string tabla, string campo, List<JsonObject> filas)
        {
            lock (db)
            {
                var d = Sesion(req);
                if (d == null) return Results.Unauthorized();
                int idEmpresa = Id(d, "idEmpresa"), idDispositivo = Id(d, "idDispositivo");
                var mapa = new List<object>();
                foreach (var f in filas)
                {
                    var fila = (f["venta"] ?? f["documento"])?.DeepClone().AsObject() ?? f;
                    if (fila != f) fila["detalles"] = f["detalles"]?.DeepClone();
                    int local = Id(fila, campo);
                    var previa = db.T(tabla).FirstOrDefault(r => Id(r, "idDispositivo") == idDispositivo && Id(r, "idLocal") == local);
                    int real = previa != null ? Id(previa, campo) : db.NextId(tabla, campo);
                    db.T(tabla).Remove(previa);
                    if (fila["ventaUUID"] != null)
                    {
                        var venta = db.DeEmpresa("Ventas", idEmpresa).FirstOrDefault(v => Igual(v["uuid"], (string)fila["ventaUUID"]));
                        if (venta != null) fila["idVenta"] = Id(venta, "id");
                    }
                    fila[campo] = real;
                    fila["idLocal"] = local;
                    fila["idEmpresa"] = idEmpresa;
                    fila["idDispositivo"] = idDispositivo;
                    db.T(tabla).Add(fila);
                    mapa.Add(new { idTemporal = local, idReal = real });
                }
                db.Save();
                return Results.Ok(mapa);
            }
        }
        api.MapPost("/Lineas/Subir", (HttpRequest req, List<JsonObject> filas) => Catalogo(req, "Lineas", "idLinea", filas));
        api.MapPost("/Inventario/Subir", (HttpRequest req, List<JsonObject> filas) => Catalogo(req, "Productos", "idInventario", filas));
        api.MapPost("/Asociados/Subir", (HttpRequest req, List<JsonObject> filas) => Catalogo(req, "Clientes", "idCliente", filas));
        api.MapPost("/Ventas/Subir", (HttpRequest req, List<JsonObject> filas) => Registros(req, "Ventas", "id", filas));
        api.MapPost("/Abonos/Subir", (HttpRequest req, List<JsonObject> filas) => Registros(req, "Abonos", "id", filas));
        api.MapPost("/Cortes/Subir", (HttpRequest req, List<JsonObject> filas) => Registros(req, "Cortes", "idCorte", filas));
        api.MapPost("/Documentos/Subir", (HttpRequest req, List<JsonObject> filas) => Registros(req, "Documentos", "idDocumento", filas));
        api.MapPost("/Inventario/Eliminados", (HttpRequest req, List<JsonObject> filas) =>
        {
            lock (db)
            {
                var d = Sesion(req);
                if (d == null) return Results.Unauthorized();
                var ids = filas.Select(f => Id(f, "idInventario")).ToHashSet();
                int borrados = db.T("Productos").RemoveAll(p => Id(p, "idEmpresa") == Id(d, "idEmpresa") && ids.Contains(Id(p, "idInventario")));
                db.Save();
                return Results.Ok(borrados);
            }
        });

        // --- Consolidated report by product, computed from the uploaded sales (cancelled ones left out) ---
        static decimal Dec(JsonNode n) => n?.GetValue<decimal>() ?? 0;
        static decimal Neta(JsonNode d) => Dec(d["cantidad"]) - Dec(d["devolucion"]);
        List<JsonObject> Ventas(int idEmpresa, DateTime inicio, DateTime fin) => db.DeEmpresa("Ventas", idEmpresa)
            .Where(v => !Igual(v["status"], "Cancelada") && v["fecha"].GetValue<DateTime>() >= inicio.Date && v["fecha"].GetValue<DateTime>() < fin.Date.AddDays(1)).ToList();
        static IEnumerable<JsonNode> Detalles(List<JsonObject> ventas) => ventas.SelectMany(v => v["detalles"]?.AsArray() ?? new JsonArray());
        List<Fila> PorProducto(int idEmpresa, DateTime inicio, DateTime fin)
        {
            var productos = db.DeEmpresa("Productos", idEmpresa);
            var lineas = db.DeEmpresa("Lineas", idEmpresa);
            return Detalles(Ventas(idEmpresa, inicio, fin)).GroupBy(d => Id(d, "productoId")).Select(g =>
            {
                var p = productos.FirstOrDefault(x => Id(x, "idInventario") == g.Key);
                int idLinea = p == null ? -1 : Id(p, "idLinea");
                return new Fila(g.Key, (string)(p?["descripcion"] ?? g.First()["descripcion"]), g.Sum(Neta), idLinea,
                    (string)lineas.FirstOrDefault(l => Id(l, "idLinea") == idLinea)?["nombreLinea"] ?? "Sin linea");
            }).OrderByDescending(f => f.CantidadTotal).ToList();
        }
        api.MapGet("/Consolidado/VentasPorProducto/{idEmpresa:int}", (int idEmpresa, DateTime inicio, DateTime fin) => { lock (db) return PorProducto(idEmpresa, inicio, fin); });

        // --- AI: a plain stand-in (no model here) that answers from the prompt it gets ---
        api.MapPost("/ChatIA", (JsonObject body) =>
        {
            string prompt = ((string)body["prompt"] ?? "").Trim();
            if (prompt == "") return Results.BadRequest("La pregunta está vacía.");
            var temas = Regex.Matches(prompt, @"\p{L}{5,}").Select(m => m.Value.ToLowerInvariant()).Distinct().Take(5);
            return Results.Ok(new
            {
                response = $"Asistente de prueba (sin modelo de IA). Tu pregunta tiene {prompt.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length} palabras: \"{prompt}\"." +
                           (temas.Any() ? $" Temas: {string.Join(", ", temas)}." : "")
            });
        });
        return app;
    }
}
