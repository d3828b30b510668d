using Microsoft.Maui.Controls;
using System.Collections.Generic;
using System.Linq;
using MauiApp6.Models;
using System;

namespace MauiApp6
{
    public partial class GaleriaImagenesPage : ContentPage
    {
        /// <summary>
        /// The highlighted chip, which is cleared before switching so that only one chip shows as
        /// selected.
        /// </summary>
        private CategoriaImagenFiltro? _categoriaSeleccionada;

        public event Action<ImagenesInventario>? OnImageSelected;

        private List<ImagenesInventario> _allImagenes = new();
        private List<CategoriaImagenFiltro> _categoriasFiltro = new();

        public GaleriaImagenesPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            _allImagenes = await App.Database.GetImagenesInventarioAsync();

            var categoriasDB = _allImagenes
                .Where(img => !string.IsNullOrEmpty(img.Categoria))
                .Select(img => img.Categoria)
                .Distinct()
                .OrderBy(c => c)
                .ToList();

            string empresa = Microsoft.Maui.Storage.Preferences.Default.Get("EMPRESA", "").Trim();
            string clave = Microsoft.Maui.Storage.Preferences.Default.Get("ClaveEmpresa", "").Trim();
            var systemCategories = new[] { "ABARROTES", "BAR", "BARBERIAS", "BASICOS", "HELADOS", "JARCIERIAS", "RESTAURANT", "USUARIOS" };

            // 1. "TODOS" first
            var filtroTodos = new CategoriaImagenFiltro { NombreCategoria = "TODOS", ValorCategoria = "TODOS", IsOwn = false, IsSelected = true };
            _categoriaSeleccionada = filtroTodos;
            _categoriasFiltro = new List<CategoriaImagenFiltro> { filtroTodos };

            // 2. Process categories
            foreach (var cat in categoriasDB)
            {
                bool isOwn = false;
                if ((!string.IsNullOrEmpty(empresa) && string.Equals(cat, empresa, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(clave) && string.Equals(cat, clave, StringComparison.OrdinalIgnoreCase)))
                {
                    isOwn = true;
                }

                // A category that matches neither stored preference and is missing from the fixed
                // list also counts as own. For example, "Papeleria" becomes a PROPIAS chip.
                // Several own categories each get their own PROPIAS chip, and each keeps its own
                // ValorCategoria for filtering.
                if (!isOwn && !systemCategories.Contains(cat.ToUpperInvariant()))
                {
                    isOwn = true;
                }

                string displayName = isOwn ? "PROPIAS" : cat;
                _categoriasFiltro.Add(new CategoriaImagenFiltro { NombreCategoria = displayName, ValorCategoria = cat, IsOwn = isOwn, IsSelected = false });
            }

            CvCategorias.ItemsSource = _categoriasFiltro;
            FiltrarImagenes();
        }


        private void OnCategoriaTapped(object sender, TappedEventArgs e)
        {
            if (e.Parameter is CategoriaImagenFiltro cat)
            {
                if (_categoriaSeleccionada != null)
                    _categoriaSeleccionada.IsSelected = false;

                _categoriaSeleccionada = cat;
                _categoriaSeleccionada.IsSelected = true;

                FiltrarImagenes();
            }
        }


        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            FiltrarImagenes();
        }

        private void FiltrarImagenes()
        {
            var texto = SbhGaleria.Text ?? string.Empty;
            // Only the first four words are used, so "coca cola lata 600 ml" searches coca, cola,
            // lata and 600.
            var palabras = texto.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Take(4).ToList();

            var filtered = _allImagenes;

            // 1. Filtro por Categoria
            if (_categoriaSeleccionada != null && _categoriaSeleccionada.NombreCategoria != "TODOS")
            {
                // Falls back to the display name when the value is empty. The match below is exact
                // and case-sensitive, unlike the search.
                var targetCat = !string.IsNullOrEmpty(_categoriaSeleccionada.ValorCategoria) ? _categoriaSeleccionada.ValorCategoria : _categoriaSeleccionada.NombreCategoria;
                filtered = filtered.Where(img => img.Categoria == targetCat).ToList();
            }

            // 2. Filtro por Búsqueda (AND)
            if (palabras.Any())
            {
                // Every word must appear in the description or the category, ignoring case. For
                // example, "coca lata" keeps "Coca Cola Lata" but drops "Coca Cola Vidrio".
                filtered = filtered.Where(img =>
                {
                    foreach (var t in palabras)
                    {
                        bool matchDesc = img.Descripcion != null && img.Descripcion.Contains(t, StringComparison.OrdinalIgnoreCase);
                        bool matchCat = img.Categoria != null && img.Categoria.Contains(t, StringComparison.OrdinalIgnoreCase);
                        if (!matchDesc && !matchCat) return false;
                    }
                    return true;
                }).ToList();
            }

            CvGaleria.ItemsSource = filtered;
        }

        private async void OnImagenSelected(object sender, SelectionChangedEventArgs e)
        {
            var seleccionado = e.CurrentSelection.FirstOrDefault() as ImagenesInventario;
            if (seleccionado != null)
            {
                // Clearing the selection lets the same image be picked again. The change this
                // fires arrives with an empty selection, which the null check ignores.
                CvGaleria.SelectedItem = null;
                // The event is raised before the page is popped, so subscribers get the image
                // while this page is still on the stack.
                OnImageSelected?.Invoke(seleccionado);
                await Navigation.PopAsync();
            }
        }
    }
}
