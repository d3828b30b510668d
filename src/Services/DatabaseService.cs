/*
 * Wraps one sqlite-net async connection to the app's database. The tables are created on the first
 * query through Db(), and each table gets typed reads and writes. Stock changes ride along with
 * sale lines (when the Inventario preference is on) and with warehouse documents. Sync support
 * reads rows flagged Sincronizado false, sets the flag by primary key, and rewrites temporary
 * negative ids with the server's. Date ranges always cover whole days with an exclusive upper
 * bound.
 */
using SQLite;
using MauiApp6.Models;
using Microsoft.Maui.Storage;

namespace MauiApp6.Services
{
    /// <summary>
    /// The app's local database, RenreRo.db3 in the app-data folder, dates stored as ticks (as
    /// VentasTouchViewModel opens it). The tables are created on first use.
    /// </summary>
    public class DatabaseService
    {
        private readonly string _dbPath = Path.Combine(FileSystem.AppDataDirectory, "RenreRo.db3");
        private readonly SQLiteAsyncConnection _database;
        private Task? _init;

        public DatabaseService()
        {
            _database = new SQLiteAsyncConnection(_dbPath, true);
        }

        private async Task<SQLiteAsyncConnection> Db()
        {
            // The creation task is stored by the first call and awaited by every later one, so the
            // tables are created once. A failed creation stays stored and is rethrown to later
            // callers.
            await (_init ??= _database.CreateTablesAsync(CreateFlags.None,
                typeof(Producto), typeof(Lineas), typeof(ImagenesInventario), typeof(ImagenLinea), typeof(Avatar),
                typeof(Clientes), typeof(Ventas), typeof(VentasDetalle), typeof(Abonos), typeof(Movimientos), typeof(Cortes),
                typeof(Documentos), typeof(DocumentosDetalle), typeof(Empresa), typeof(Usuarios), typeof(Vendedores),
                typeof(ProductoEliminado)));
            return _database;
        }

        public async Task ResetDatabaseAsync()
        {
            // The connection is closed before the database file and its journal and WAL side files
            // are deleted.
            await _database.CloseAsync();
            foreach (var ext in new[] { "", "-journal", "-shm", "-wal" })
                if (File.Exists(_dbPath + ext)) File.Delete(_dbPath + ext);
        }

        // ---------- Producto ----------
        public async Task<List<Producto>> GetProductosAsync() => await (await Db()).Table<Producto>().ToListAsync();

        /// <summary>
        /// Lookup by primary key; returns null when no product has that id.
        /// </summary>
        public async Task<Producto?> GetProductoByIdAsync(int idInventario) =>
            await (await Db()).FindAsync<Producto>(idInventario);

        /// <summary>
        /// Codigo is indexed but not unique, so this returns the first matching row, or null.
        /// </summary>
        public async Task<Producto?> GetProductoByCodigoAsync(string codigo) =>
            await (await Db()).Table<Producto>().Where(p => p.Codigo == codigo).FirstOrDefaultAsync();

        /// <summary>Local products get negative ids: -1, -2, ... below the lowest one.</summary>
        public async Task<int> GetNextNegativeProductoIdAsync() =>
            Math.Min(await (await Db()).ExecuteScalarAsync<int>("SELECT MIN(IdInventario) FROM Producto"), 0) - 1;

        /// <summary>
        /// A plain insert, since the key is set by the caller: an IdInventario already present
        /// fails with a constraint error.
        /// </summary>
        public async Task<int> SaveProductoAsync(Producto producto) => await (await Db()).InsertAsync(producto);

        public async Task<int> UpdateProductoAsync(Producto producto) => await (await Db()).UpdateAsync(producto);

        /// <summary>
        /// True as soon as any sale line refers to the product, cancelled sales included.
        /// </summary>
        public async Task<bool> ProductoTieneVentasAsync(int idInventario) =>
            await (await Db()).Table<VentasDetalle>().Where(d => d.ProductoId == idInventario).CountAsync() > 0;

        /// <summary>Deletes the product and logs the deletion for the server (local ids were never uploaded).</summary>
        public async Task<bool> EliminarProductoConBitacoraAsync(int idInventario)
        {
            try
            {
                // The deletion and the log entry share one transaction, so a failure anywhere
                // rolls both back and returns false. For example, id 17 is deleted and logged,
                // while id -3 is only deleted.
                await (await Db()).RunInTransactionAsync(c =>
                {
                    c.Delete<Producto>(idInventario);
                    if (idInventario > 0)
                        c.InsertOrReplace(new ProductoEliminado { IdInventario = idInventario, FechaEliminacion = DateTime.Now });
                });
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Products from the server: inserted or replaced, marked as synced.</summary>
        public async Task<int> InsertAllProductosAsync(List<Producto> productos)
        {
            // The flag is set on the caller's objects before OR REPLACE, so a server copy
            // overwrites any local edit of the same id.
            productos.ForEach(p => p.Sincronizado = true);
            return await (await Db()).InsertAllAsync(productos, "OR REPLACE");
        }

        // ---------- Lineas ----------
        public async Task<List<Lineas>> GetLineasAsync() => await (await Db()).Table<Lineas>().ToListAsync();

        /// <summary>Local lines get -2, -3, ...: -1 is "Sin linea" and 0 "Todas".</summary>
        public async Task<int> GetNextNegativeLineaIdAsync() =>
            Math.Min(await (await Db()).ExecuteScalarAsync<int>("SELECT MIN(IdLinea) FROM Lineas"), -1) - 1;

        /// <summary>
        /// Insert or replace: saving a line with an existing IdLinea overwrites it.
        /// </summary>
        public async Task<int> SaveLineaAsync(Lineas linea) => await (await Db()).InsertOrReplaceAsync(linea);

        public async Task<int> InsertAllLineasAsync(List<Lineas> lineas) => await (await Db()).InsertAllAsync(lineas, "OR REPLACE");

        // ---------- Imágenes y avatares ----------
        public async Task<List<ImagenesInventario>> GetImagenesInventarioAsync() =>
            await (await Db()).Table<ImagenesInventario>().ToListAsync();

        /// <summary>
        /// IFNULL gives 0 instead of null when the table is empty.
        /// </summary>
        public async Task<int> GetMaxIdImagenInventarioAsync() =>
            await (await Db()).ExecuteScalarAsync<int>("SELECT IFNULL(MAX(IdImagen), 0) FROM ImagenesInventario");

        public async Task<int> InsertAllImagenesInventarioAsync(List<ImagenesInventario> imagenes) =>
            await (await Db()).InsertAllAsync(imagenes, "OR REPLACE");

        public async Task<List<ImagenLinea>> GetImagenesLineasAsync() => await (await Db()).Table<ImagenLinea>().ToListAsync();

        public async Task<int> BorrarImagenesLineasAsync() => await (await Db()).DeleteAllAsync<ImagenLinea>();

        public async Task<int> InsertAllImagenesLineasAsync(List<ImagenLinea> imagenes) =>
            await (await Db()).InsertAllAsync(imagenes, "OR REPLACE");

        /// <summary>
        /// Same as above, for the Avatares table.
        /// </summary>
        public async Task<int> GetMaxIdAvatarAsync() =>
            await (await Db()).ExecuteScalarAsync<int>("SELECT IFNULL(MAX(IdAvatar), 0) FROM Avatares");

        public async Task<int> InsertAllAvataresAsync(List<Avatar> avatares) => await (await Db()).InsertAllAsync(avatares, "OR REPLACE");

        // ---------- Clientes ----------
        public async Task<List<Clientes>> GetClientesAsync() => await (await Db()).Table<Clientes>().ToListAsync();

        public async Task<int> UpdateClienteAsync(Clientes cliente) => await (await Db()).UpdateAsync(cliente);

        /// <summary>Customers from the server: inserted or replaced, marked as synced.</summary>
        public async Task<int> InsertAllClientesAsync(List<Clientes> clientes)
        {
            clientes.ForEach(c => c.Sincronizado = true);
            return await (await Db()).InsertAllAsync(clientes, "OR REPLACE");
        }

        // ---------- Ventas ----------
        /// <summary>Inserts the sale, gives it a UUID if it has none and returns its new Id.</summary>
        public async Task<int> SaveVentasAsync(Ventas venta)
        {
            // A UUID set by the caller is kept; only a null or empty one gets a new Guid.
            if (string.IsNullOrEmpty(venta.UUID)) venta.UUID = Guid.NewGuid().ToString();
            await (await Db()).InsertAsync(venta);
            return venta.Id;
        }

        public async Task<int> UpdateVentasAsync(Ventas venta) => await (await Db()).UpdateAsync(venta);

        /// <summary>A transaction around several of these calls (they share one connection); a rollback with none open does nothing.</summary>
        public Task IniciarTransaccionAsync() => Transaccion(c => c.BeginTransaction());
        public Task ConfirmarTransaccionAsync() => Transaccion(c => c.Commit());
        public Task DeshacerTransaccionAsync() => Transaccion(c => c.Rollback());

        private async Task Transaccion(Action<SQLiteConnection> paso)
        {
            // The step runs on the synchronous connection under the async connection's lock, so no
            // other queued database work runs in the middle of a Begin, Commit or Rollback.
            // Because every method here shares this connection, calls made between Iniciar and
            // Confirmar fall inside the transaction.
            var conexion = (await Db()).GetConnection();
            using (conexion.Lock()) paso(conexion);
        }

        public async Task<Ventas?> GetVentasByIdAsync(int id) => await (await Db()).FindAsync<Ventas>(id);

        /// <summary>A customer's credit sales that still owe something, for ClientesPage's payments.</summary>
        public async Task<List<Ventas>> GetVentasCreditoPendientesAsync(int idCliente) =>
            await (await Db()).Table<Ventas>().Where(v => v.idCliente == idCliente && v.Credito && v.Saldo > 0 && v.Status != "Cancelada").ToListAsync();

        /// <summary>
        /// Sales whose Corte flag is still false.
        /// </summary>
        public async Task<List<Ventas>> GetVentasSinCorteAsync() =>
            await (await Db()).Table<Ventas>().Where(v => !v.Corte).ToListAsync();

        /// <summary>The sales of fecha's calendar day.</summary>
        public async Task<List<Ventas>> GetVentasPorFechaAsync(DateTime fecha)
        {
            // For example, a fecha of 14:30 on a day gives desde as that day's midnight and hasta
            // as the next midnight, which is excluded.
            DateTime desde = fecha.Date, hasta = fecha.Date.AddDays(1);
            return await (await Db()).Table<Ventas>().Where(v => v.Fecha >= desde && v.Fecha < hasta).ToListAsync();
        }

        /// <summary>Orders on their way, with the customer's name filled in.</summary>
        public async Task<List<Ventas>> GetPedidosEnRutaAsync()
        {
            // Orders are sorted oldest first. Names come from one dictionary of all customers, and
            // an id with no customer shows "Desconocido".
            var pedidos = await (await Db()).Table<Ventas>().Where(v => v.Status == "En Ruta").OrderBy(v => v.Fecha).ToListAsync();
            var clientes = (await GetClientesAsync()).ToDictionary(c => c.IdCliente, c => c.Nombre);
            foreach (var p in pedidos)
                p.ClienteNombre = clientes.TryGetValue(p.idCliente, out var nombre) ? nombre : "Desconocido";
            return pedidos;
        }

        /// <summary>
        /// The demo company (IdEmpresa 46 or EMPRESA "FRUTERIA", as MainPage tells it) may record 20
        /// sales a day on this device; any other company has no limit.
        /// </summary>
        public async Task<bool> PuedeRealizarVentaDemoAsync()
        {
            bool esDemo = Preferences.Default.Get("IdEmpresa", 0) == 46 ||
                          Preferences.Default.Get("EMPRESA", "").Trim().ToUpper() == "FRUTERIA";
            if (!esDemo) return true;
            // The day's count includes cancelled sales: with 19 recorded a sale is allowed, with
            // 20 it is not.
            return (await GetVentasPorFechaAsync(DateTime.Now)).Count < 20;
        }

        /// <summary>Tickets and amount sold per hour (0-23, empty hours too) over whole days, cancelled sales left out.</summary>
        public async Task<List<VentaPorHoraReporte>> GetVentasPorHoraAsync(DateTime inicio, DateTime fin)
        {
            // fin's whole day is included, so inicio equal to fin gives a one-day range.
            DateTime desde = inicio.Date, hasta = fin.Date.AddDays(1);
            var ventas = await (await Db()).Table<Ventas>()
                .Where(v => v.Fecha >= desde && v.Fecha < hasta && v.Status != "Cancelada").ToListAsync();
            // All 24 hours are returned even when empty, so an hour with no sales reads 0 tickets
            // and 0 sold. A sale at 09:45 counts in Hora 9.
            return Enumerable.Range(0, 24).Select(h => new VentaPorHoraReporte
            {
                Hora = h,
                Tickets = ventas.Count(v => v.Fecha.Hour == h),
                TotalVendido = ventas.Where(v => v.Fecha.Hour == h).Sum(v => v.Total)
            }).ToList();
        }

        /// <summary>Quantity, sales and cost per product over whole days, cancelled sales left out.</summary>
        public async Task<List<UtilidadReporte>> GetUtilidadesPorPeriodoAsync(DateTime? inicio, DateTime? fin)
        {
            // A null bound means today, so (null, null) covers just today.
            DateTime desde = (inicio ?? DateTime.Today).Date, hasta = (fin ?? DateTime.Today).Date.AddDays(1);
            // The join keeps only lines whose sale falls in the range and is not cancelled.
            var detalles = await (await Db()).QueryAsync<VentasDetalle>(
                "SELECT d.* FROM VentasDetalle d JOIN Ventas v ON v.Id = d.VentasId WHERE v.Fecha >= ? AND v.Fecha < ? AND v.Status <> ?",
                desde, hasta, "Cancelada");
            // Lines are grouped per product, and the description is taken from the first line.
            // Quantity is net of returns: a line of 5 with 1 returned plus a line of 3 with none
            // gives 7.
            return detalles.GroupBy(d => d.ProductoId).Select(g => new UtilidadReporte
            {
                ProductoId = g.Key,
                Descripcion = g.First().Descripcion,
                CantidadTotal = g.Sum(d => d.Cantidad - d.Devolucion),
                ImporteTotal = g.Sum(d => d.ImporteTotal),
                CostoTotal = g.Sum(d => d.CostoTotal)
            }).ToList();
        }

        // ---------- VentasDetalle ----------
        /// <summary>Inserts a sale line; with Inventario on, the product's stock goes down by what was sold.</summary>
        public async Task<int> SaveDetalleAsync(VentasDetalle detalle)
        {
            var db = await Db();
            int insertadas = await db.InsertAsync(detalle);
            // Stock moves only when the Inventario preference is on, by the net quantity: Cantidad
            // 3 with Devolucion 1 lowers Existencia by 2. A product not found locally is skipped.
            if (Preferences.Default.Get("Inventario", false))
            {
                var producto = await db.FindAsync<Producto>(detalle.ProductoId);
                if (producto != null)
                {
                    producto.Existencia -= detalle.Cantidad - detalle.Devolucion;
                    // The product is flagged unsynced so its new stock gets uploaded.
                    producto.Sincronizado = false;
                    await db.UpdateAsync(producto);
                }
            }
            return insertadas;
        }

        public async Task<List<VentasDetalle>> GetDetallesByVentasIdAsync(int ventasId) =>
            await (await Db()).Table<VentasDetalle>().Where(d => d.VentasId == ventasId).ToListAsync();

        /// <summary>
        /// Same query as GetDetallesByVentasIdAsync, under another name.
        /// </summary>
        public Task<List<VentasDetalle>> ObtenerDetallesPorVentasIdAsync(int ventasId) => GetDetallesByVentasIdAsync(ventasId);

        // ---------- Abonos ----------
        public async Task<int> SaveAbonoAsync(Abonos abono) => await (await Db()).InsertAsync(abono);

        public async Task<int> UpdateAbonoAsync(Abonos abono) => await (await Db()).UpdateAsync(abono);

        public async Task<List<Abonos>> GetAbonosSinCorteAsync() =>
            await (await Db()).Table<Abonos>().Where(a => !a.Corte).ToListAsync();

        /// <summary>
        /// Removes every payment of the sale and returns how many rows were deleted.
        /// </summary>
        public async Task<int> EliminarAbonosPorVentaAsync(int ventaId) =>
            await (await Db()).Table<Abonos>().DeleteAsync(a => a.idVenta == ventaId);

        // ---------- Movimientos y cortes ----------
        /// <summary>A new movement (Id 0) is inserted, an existing one updated.</summary>
        public async Task<int> SaveMovimientoAsync(Movimientos movimiento) =>
            movimiento.Id == 0 ? await (await Db()).InsertAsync(movimiento) : await (await Db()).UpdateAsync(movimiento);

        public async Task<List<Movimientos>> GetMovimientosSinCorteAsync() =>
            await (await Db()).Table<Movimientos>().Where(m => !m.Corte).ToListAsync();

        /// <summary>
        /// Movements whose idCorte matches the given closing id.
        /// </summary>
        public async Task<List<Movimientos>> GetMovimientosPorCorteAsync(int idCorte) =>
            await (await Db()).Table<Movimientos>().Where(m => m.idCorte == idCorte).ToListAsync();

        /// <summary>Inserts the closing; its IdCorte is set on the object.</summary>
        public async Task<int> SaveCorteAsync(Cortes corte) => await (await Db()).InsertAsync(corte);

        /// <summary>
        /// Newest closing first.
        /// </summary>
        public async Task<List<Cortes>> GetCortesAsync() =>
            await (await Db()).Table<Cortes>().OrderByDescending(c => c.FechaHora).ToListAsync();

        // ---------- Documentos (Almacén) ----------
        /// <summary>Documents of whole days desde..hasta, newest first.</summary>
        public async Task<List<Documentos>> GetDocumentosAsync(DateTime? desde, DateTime? hasta)
        {
            // Null bounds mean today; the end day is included whole.
            DateTime inicio = (desde ?? DateTime.Today).Date, fin = (hasta ?? DateTime.Today).Date.AddDays(1);
            return await (await Db()).Table<Documentos>().Where(d => d.Fecha >= inicio && d.Fecha < fin)
                .OrderByDescending(d => d.Fecha).ToListAsync();
        }

        public async Task<List<DocumentosDetalle>> GetDocumentosDetalleAsync(int idDocumento) =>
            await (await Db()).Table<DocumentosDetalle>().Where(d => d.idDocumento == idDocumento).ToListAsync();

        /// <summary>
        /// Folios count separately per document type: the first of a type is 1, and the one after
        /// folio 12 is 13.
        /// </summary>
        public async Task<int> GetNextFolioAsync(int idTipo) =>
            await (await Db()).ExecuteScalarAsync<int>("SELECT IFNULL(MAX(Folio), 0) FROM Documentos WHERE idTipo = ?", idTipo) + 1;

        /// <summary>
        /// Saves the document and its lines in one transaction; an entrada (idTipo 5) adds the
        /// quantities to stock, a salida takes them off.
        /// </summary>
        public async Task SaveDocumentosAsync(Documentos documento, List<DocumentosDetalle> detalles)
        {
            await (await Db()).RunInTransactionAsync(c =>
            {
                // The document goes in first, and its idDocumento is then copied onto every line.
                c.Insert(documento);
                foreach (var d in detalles)
                {
                    d.idDocumento = documento.idDocumento;
                    c.Insert(d);
                    var producto = c.Find<Producto>(d.idInventario);
                    // A line whose product is not in the local table is still saved, only without
                    // a stock change.
                    if (producto == null) continue;
                    // idTipo 5 adds and any other type subtracts: a salida of 4 on a stock of 10
                    // leaves 6. There is no floor, so stock can go below zero.
                    producto.Existencia += documento.idTipo == 5 ? d.Cantidad : -d.Cantidad;
                    producto.Sincronizado = false;
                    c.Update(producto);
                }
            });
        }

        // ---------- Empresa, usuarios, vendedores ----------
        public async Task<List<Empresa>> GetDatosEmpresaAsync() => await (await Db()).Table<Empresa>().ToListAsync();

        public async Task<List<Usuarios>> GetUsuariosAsync() => await (await Db()).Table<Usuarios>().ToListAsync();

        public async Task<List<Vendedores>> GetVendedoresAsync() => await (await Db()).Table<Vendedores>().ToListAsync();

        // ---------- Sincronización (SyncService) ----------
        public async Task<List<T>> GetPendientesAsync<T>() where T : new() =>
            await (await Db()).QueryAsync<T>($"SELECT * FROM {(await _database.GetMappingAsync<T>()).TableName} WHERE Sincronizado = 0");

        public async Task MarcarSincronizadosAsync<T>(IEnumerable<int> ids) where T : new()
        {
            var map = await (await Db()).GetMappingAsync<T>();
            await _database.RunInTransactionAsync(c =>
            {
                // Runs one UPDATE per id inside a single transaction, using the table and
                // primary-key names from the type's mapping. An id with no row changes nothing.
                foreach (var id in ids) c.Execute($"UPDATE {map.TableName} SET Sincronizado = 1 WHERE {map.PK.Name} = ?", id);
            });
        }

        /// <summary>Re-keys temporary (negative) ids with the server's: the row itself and the columns that point at it.</summary>
        public async Task AplicarMapeoAsync<T>(List<SyncMapeoResponse> mapa, params (string tabla, string columna)[] referencias) where T : new()
        {
            var map = await (await Db()).GetMappingAsync<T>();
            await _database.RunInTransactionAsync(c =>
            {
                // For each pair, the primary key is rewritten first, then each referencing column.
                // Mapping -3 to 812 for Producto with ("VentasDetalle", "ProductoId") turns row -3
                // into 812, along with every detail line that points at -3.
                foreach (var m in mapa)
                    foreach (var (tabla, columna) in referencias.Prepend((map.TableName, map.PK.Name)))
                        c.Execute($"UPDATE {tabla} SET {columna} = ? WHERE {columna} = ?", m.IdReal, m.IdTemporal);
            });
        }

        public async Task<List<ProductoEliminado>> GetProductosEliminadosAsync() => await (await Db()).Table<ProductoEliminado>().ToListAsync();

        /// <summary>
        /// Empties the deletion log and returns the number of rows removed.
        /// </summary>
        public async Task<int> BorrarProductosEliminadosAsync() => await (await Db()).DeleteAllAsync<ProductoEliminado>();

        /// <summary>The server's list replaces the table (users, sellers, company).</summary>
        public async Task ReemplazarTodosAsync<T>(List<T> filas) where T : new() =>
            await (await Db()).RunInTransactionAsync(c => { c.DeleteAll<T>(); c.InsertAll(filas, false); });
    }
}
