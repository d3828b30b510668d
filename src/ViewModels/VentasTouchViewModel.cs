using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using MauiApp6.Models;
using MauiApp6.Services;
using MauiApp6.Controls;
using SQLite;

namespace MauiApp6.ViewModels;

/// <summary>
/// Touch sales screen state: loads categories (Lineas) and all active products once, then filters
/// in memory when a category is tapped.
/// </summary>
public class VentasTouchViewModel : BindableObject
{
    private bool _isLoading = true;
    private readonly DatabaseService _dbService;
    private SQLiteAsyncConnection _dbLectura;

    // Almacenamos TODOS los productos de la tienda en memoria para que el cambio de categoría sea instantáneo
    private List<Producto> _todosLosProductos = new List<Producto>();

    public bool IsLoading
    {
        get => _isLoading;
        set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); }
    }
    public ObservableCollection<Lineas> Lineas { get; set; } = new();

    // Para que los Frames se iluminen al tocarlos
    private Lineas _lineaSeleccionada;
    public Lineas LineaSeleccionada
    {
        get => _lineaSeleccionada;
        set
        {
            // Re-tapping the selected category returns here, so the product list is not rebuilt.
            if (_lineaSeleccionada == value) return;

            // Only one category stays highlighted: the previous one is cleared before the new one
            // is marked.
            if (_lineaSeleccionada != null) _lineaSeleccionada.IsSelected = false;
            _lineaSeleccionada = value;
            if (_lineaSeleccionada != null) _lineaSeleccionada.IsSelected = true;

            OnPropertyChanged(nameof(LineaSeleccionada));

            // Filtering is driven from the setter, so both the tap command and the automatic first
            // selection refresh the product list.
            if (_lineaSeleccionada != null) OnFiltrarPorLinea(_lineaSeleccionada);
        }
    }

    private ObservableCollection<Producto> _productosVisibles = new();
    public ObservableCollection<Producto> ProductosVisibles
    {
        get => _productosVisibles;
        set { _productosVisibles = value; OnPropertyChanged(nameof(ProductosVisibles)); }
    }

    private Producto _productoSeleccionado;
    public Producto ProductoSeleccionado
    {
        get => _productoSeleccionado;
        set { _productoSeleccionado = value; OnPropertyChanged(nameof(ProductoSeleccionado)); }
    }

    // Comandos para los botones
    public ICommand AgregarProductoCommand { get; }
    public ICommand FiltrarPorLineaCommand { get; }

    // Acción para notificar a VentasPage que todo terminó de cargar
    public Action<bool> OnCargaCompleta { get; set; }

    /// <summary>
    /// Loading starts from the constructor without awaiting, so Lineas and ProductosVisibles fill
    /// in later; subscribe to OnCargaCompleta before the load ends to learn when it is done.
    /// </summary>
    public VentasTouchViewModel(DatabaseService dbService)
    {
        _dbService = dbService;

        // --- ¡AQUÍ ESTÁ LA MAGIA DEL TOUCH! ---
        FiltrarPorLineaCommand = new Command<Lineas>((lineaTocada) =>
        {
            LineaSeleccionada = lineaTocada;
        });

        CargarLineasAsync();
    }

    /// <summary>
    /// async void: exceptions are caught inside because none could reach a caller; the finally
    /// block always clears IsLoading and raises OnCargaCompleta.
    /// </summary>
    private async void CargarLineasAsync()
    {
        IsLoading = true;
        try
        {
            string databasePath = Path.Combine(FileSystem.AppDataDirectory, "RenreRo.db3");
            // A separate connection is opened on the same database file for these reads instead of
            // going through _dbService.
            _dbLectura = new SQLiteAsyncConnection(databasePath, true);

            // 1. Descargamos las Líneas (Categorías)
            var lineasDb = await _dbLectura.Table<Lineas>().OrderBy(l => l.Orden).ToListAsync();

            // 2. Descargamos TODOS los productos de la base de datos una sola vez (Eager Loading)
            var productosDb = await _dbLectura.Table<Producto>().ToListAsync();
            // Inactive products and those with IdLinea -1 never appear in any category, including
            // "Todas".
            _todosLosProductos = productosDb
                .Where(p => p.Status && p.IdLinea != -1)
                .OrderBy(p => p.Orden)
                .ThenBy(p => p.Descripcion)
                .ToList();

            // 3. Descargamos todas las imágenes de productos (BLOBs) en bulto
            var listaImagenes = await _dbLectura.Table<ImagenesInventario>().ToListAsync();
            // ToDictionary throws on a duplicate IdImagen; the catch then aborts the whole load
            // and no categories are shown.
            var diccionarioImagenes = listaImagenes.ToDictionary(img => img.IdImagen, img => img.DatosImagen);

            // 4. Construimos las imágenes de productos desde la memoria (en background thread)
            await Task.Run(() =>
            {
                foreach (var prod in _todosLosProductos)
                {
                    if (prod.IdImagen.HasValue)
                    {
                        if (diccionarioImagenes.TryGetValue(prod.IdImagen.Value, out var datosImagen) && datosImagen != null && datosImagen.Length > 0)
                        {
                            // The file name depends only on the image id, so an existing cache
                            // file is reused even if the stored bytes have changed since.
                            string nombreTemporal = $"prod_img_{prod.IdImagen.Value}.png";
                            string rutaFisica = Path.Combine(FileSystem.CacheDirectory, nombreTemporal);
                            if (!File.Exists(rutaFisica)) { File.WriteAllBytes(rutaFisica, datosImagen); }
                            // A product without an image id, or whose image is missing or empty,
                            // keeps whatever ImgSource it already had.
                            prod.ImgSource = ImageSource.FromFile(rutaFisica);
                        }
                    }
                }
            });

            // 5. Construimos las imágenes de las líneas (Categorías) y las agregamos a la colección visual
            Lineas.Clear();

            var listaImagenesLineas = await _dbLectura.Table<ImagenLinea>().ToListAsync();
            // Same duplicate-key rule as product images: a repeated IdImagenLinea throws and
            // aborts the load.
            var diccionarioImagenesLineas = listaImagenesLineas.ToDictionary(img => img.IdImagenLinea, img => img.DatosImagen);

            await Task.Run(() =>
            {
                foreach (var linea in lineasDb)
                {
                    if (linea.IdImagenLinea.HasValue)
                    {
                        if (diccionarioImagenesLineas.TryGetValue(linea.IdImagenLinea.Value, out var datosImagen) && datosImagen != null && datosImagen.Length > 0)
                        {
                            string nombreTemporal = $"linea_img_{linea.IdImagenLinea.Value}.png";
                            string rutaFisica = Path.Combine(FileSystem.CacheDirectory, nombreTemporal);
                            if (!File.Exists(rutaFisica)) { File.WriteAllBytes(rutaFisica, datosImagen); }
                            linea.ImgSource = ImageSource.FromFile(rutaFisica);
                        }
                    }
                }
            });

            // Lines are added after the background image pass so the collection bound to the UI is
            // modified only from this context.
            foreach (var linea in lineasDb)
            {
                Lineas.Add(linea);
            }

            // 6. Seleccionamos la primera línea automáticamente (Esto disparará el filtro de productos)
            LineaSeleccionada = Lineas.FirstOrDefault();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Error al cargar líneas: " + ex.Message);
        }
        finally
        {
            // Loading succeeded when at least one category was loaded; an exception before the
            // lines are added reports false.
            IsLoading = false;
            // Notificamos a VentasPage que la pantalla física está lista para mostrarse
            OnCargaCompleta?.Invoke(Lineas.Count > 0);
        }
    }

    private void OnFiltrarPorLinea(Lineas linea)
    {
        if (linea == null) return;

        IEnumerable<Producto> productosFiltrados;

        // "Todas" trae lo que exista en las demás líneas
        if (linea.IdLinea == 0)
        {
            // IdLinea 0 is treated as "all" and shows every product kept after the initial filter.
            productosFiltrados = _todosLosProductos;
        }
        else
        {
            // Filtramos la lista maestra instantáneamente en memoria RAM sin ir a la BD
            productosFiltrados = _todosLosProductos.Where(p => p.IdLinea == linea.IdLinea);
        }

        // El control nativo de Maui se refresca al reasignar la colección
        ProductosVisibles = new ObservableCollection<Producto>(productosFiltrados);
        System.Console.WriteLine($"El usuario seleccionó: {linea.NombreLinea}");
    }
}
