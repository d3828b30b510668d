// Stand-in for the back-end's database: tables of JSON rows kept in memory and written to one JSON file after each change.
// At its first start it builds its own image catalogues (small PNGs it draws) and the demo company FRUTERIA (id 46).
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Backend;

public class Store
{
    static readonly string[] Modulos = { "clientes", "credito", "inventario", "pedidos", "vendedores", "pantallaSecundaria" };
    readonly string _file;
    readonly Dictionary<string, List<JsonObject>> _t;

    public Store(string file)
    {
        _file = file;
        _t = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, List<JsonObject>>>(File.ReadAllText(file), new JsonSerializerOptions(JsonSerializerDefaults.Web)) : new();
        if (_t.Count == 0) Sembrar();
    }

    public List<JsonObject> T(string tabla) => _t.TryGetValue(tabla, out var t) ? t : _t[tabla] = new();

    public void Save() => File.WriteAllText(_file, JsonSerializer.Serialize(_t));

    public static int Id(JsonNode row, string campo) => row[campo]?.GetValue<int>() ?? 0;

    public int NextId(string tabla, string campo) => T(tabla).Select(r => Id(r, campo)).DefaultIfEmpty(0).Max() + 1;

    public static bool Igual(JsonNode a, string b) => string.Equals((string)a, b, StringComparison.OrdinalIgnoreCase);

    public List<JsonObject> DeEmpresa(string tabla, int idEmpresa) => T(tabla).Where(r => Id(r, "idEmpresa") == idEmpresa).ToList();

    /// <summary>Licence answer: the six modules and the activation are always refused.</summary>
    public static JsonObject SinLicencia(JsonObject o)
    {
        foreach (var m in Modulos) o[m] = false;
        o["activo"] = false;
        return o;
    }

    public JsonObject NuevaEmpresa(string nombre, string correo, string clave, string password, string nombreCliente, int? id = null)
    {
        var e = new JsonObject
        {
            ["idEmpresa"] = id ?? NextId("Empresas", "idEmpresa"), ["nombreEmpresa"] = nombre, ["correo"] = correo, ["clave"] = clave,
            ["password"] = password, ["nombreCliente"] = nombreCliente, ["status"] = true,
            ["logoGrande"] = Png(0x2E7D32, 64), ["logoPequeño"] = Png(0x2E7D32, 32), ["logoTicket"] = Png(0x000000, 32)
        };
        T("Empresas").Add(e);
        T("Usuarios").Add(new JsonObject
        {
            ["idUsuario"] = NextId("Usuarios", "idUsuario"), ["idEmpresa"] = Id(e, "idEmpresa"), ["nombre"] = nombreCliente,
            ["password"] = password, ["idAvatar"] = 1, ["perfil"] = 1
        });
        // The counter customer that the sales screen books cash sales to.
        T("Clientes").Add(new JsonObject
        {
            ["idCliente"] = NextId("Clientes", "idCliente"), ["idEmpresa"] = Id(e, "idEmpresa"), ["nombre"] = "Mostrador",
            ["credito"] = false, ["saldo"] = 0m, ["sincronizado"] = true
        });
        return e;
    }

    public JsonObject Dispositivo(int idEmpresa, string androidId, string alias)
    {
        var d = T("Dispositivos").FirstOrDefault(x => Id(x, "idEmpresa") == idEmpresa && Igual(x["androidId"], androidId));
        if (d == null) T("Dispositivos").Add(d = new JsonObject { ["idDispositivo"] = NextId("Dispositivos", "idDispositivo"), ["idEmpresa"] = idEmpresa, ["androidId"] = androidId });
        d["alias"] = alias;
        d["token"] = Guid.NewGuid().ToString("N");
        return d;
    }

    /// <summary>The sample catalogue (a fruit shop): two lines and their products, added to the company.</summary>
    public (int lineas, int productos) CatalogoMuestra(int idEmpresa)
    {
        var lineas = new[] { ("FRUTAS", 1, new[] { ("Manzana roja", 28m, 45m), ("Plátano", 14m, 25m), ("Naranja", 12m, 22m) }),
                             ("VERDURAS", 2, new[] { ("Jitomate", 18m, 32m), ("Cebolla blanca", 15m, 28m), ("Aguacate", 40m, 70m) }) };
        int n = 0;
        foreach (var (nombre, orden, productos) in lineas)
        {
            int idLinea = NextId("Lineas", "idLinea");
            T("Lineas").Add(new JsonObject { ["idLinea"] = idLinea, ["idEmpresa"] = idEmpresa, ["nombreLinea"] = nombre, ["orden"] = orden, ["idImagenLinea"] = orden, ["sincronizado"] = true });
            foreach (var (desc, costo, precio) in productos)
            {
                n++;
                int id = NextId("Productos", "idInventario");
                var img = T("ImagenesInventario").FirstOrDefault(i => Igual(i["descripcion"], desc));
                T("Productos").Add(new JsonObject
                {
                    ["idInventario"] = id, ["idEmpresa"] = idEmpresa, ["codigo"] = (7500000 + id).ToString(), ["descripcion"] = desc, ["idLinea"] = idLinea,
                    ["costo"] = costo, ["precio1"] = precio, ["precio2"] = precio - 2, ["precio3"] = precio - 4, ["precio4"] = precio - 6,
                    ["orden"] = n, ["esGranel"] = true, ["status"] = true, ["idImagen"] = img == null ? null : Id(img, "idImagen"), ["existencia"] = 50m, ["sincronizado"] = true
                });
            }
        }
        return (lineas.Length, n);
    }

    void Sembrar()
    {
        string[] iconos = { "FRUTAS", "VERDURAS", "ABARROTES", "BEBIDAS" };
        for (int i = 0; i < iconos.Length; i++)
            T("ImagenesLineas").Add(new JsonObject { ["idImagenLinea"] = i + 1, ["descripcion"] = iconos[i], ["datosImagen"] = Png(0x0284C7 + 0x202000u * (uint)i, 32) });
        string[] fotos = { "Manzana roja", "Plátano", "Naranja", "Jitomate", "Cebolla blanca", "Aguacate" };
        for (int i = 0; i < fotos.Length; i++)
            T("ImagenesInventario").Add(new JsonObject { ["idImagen"] = i + 1, ["descripcion"] = fotos[i], ["categoria"] = "BASICOS", ["datosImagen"] = Png(0xC62828 + 0x101000u * (uint)i, 32) });
        for (int i = 1; i <= 3; i++)
            T("Avatares").Add(new JsonObject { ["idAvatar"] = i, ["imagen"] = Png(0x6A1B9A * (uint)i & 0xFFFFFF, 32) });

        var demo = NuevaEmpresa("FRUTERIA", "demo@fruteria.example", "FRUTERIA", "DEMO_PASSWORD", "Administrador", 46);
        CatalogoMuestra(46);
        T("Usuarios").Add(new JsonObject { ["idUsuario"] = NextId("Usuarios", "idUsuario"), ["idEmpresa"] = 46, ["nombre"] = "Cajero", ["password"] = "0000", ["idAvatar"] = 2, ["perfil"] = 0 });
        foreach (var (nombre, comision) in new[] { ("Mostrador", 0.0), ("Ruta Centro", 5.0) })
            T("Vendedores").Add(new JsonObject { ["id"] = NextId("Vendedores", "id"), ["idEmpresa"] = 46, ["vendedor"] = nombre, ["comision"] = comision, ["imagen"] = Png(0x455A64, 32) });
        T("Clientes").Add(new JsonObject
        {
            ["idCliente"] = NextId("Clientes", "idCliente"), ["idEmpresa"] = 46, ["nombre"] = "RESTAURANTE LA HUERTA", ["direccion"] = "AV. CENTRAL 10", ["telefono"] = "5500000000",
            ["whatsApp"] = "5500000000", ["credito"] = true, ["saldo"] = 0m, ["sincronizado"] = true
        });
        Save();
    }

    /// <summary>A small square PNG of one colour, drawn here (RGB, no filter, zlib-compressed rows), as base64 (how byte[] travels).</summary>
    static string Png(uint rgb, int lado)
    {
        var filas = new byte[lado * (1 + lado * 3)];
        for (int y = 0; y < lado; y++)
            for (int x = 0; x < lado; x++)
            {
                int p = y * (1 + lado * 3) + 1 + x * 3;
                filas[p] = (byte)(rgb >> 16); filas[p + 1] = (byte)(rgb >> 8); filas[p + 2] = (byte)rgb;
            }
        var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) z.Write(filas);
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13];
        ihdr[3] = (byte)lado; ihdr[7] = (byte)lado; ihdr[8] = 8; ihdr[9] = 2;
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return Convert.ToBase64String(png.ToArray());
    }

    static void Chunk(Stream s, string tipo, byte[] datos)
    {
        var cuerpo = System.Text.Encoding.ASCII.GetBytes(tipo).Concat(datos).ToArray();
        s.Write(BigEndian((uint)datos.Length));
        s.Write(cuerpo);
        uint c = 0xFFFFFFFF;
        foreach (var b in cuerpo)
        {
            c ^= b;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        }
        s.Write(BigEndian(~c));
    }

    static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
}
