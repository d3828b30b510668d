using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;

namespace MauiApp6
{
    public partial class PrecioPage : Popup
    {
        public PrecioPage()
        {
            InitializeComponent();

            // Inicializamos el texto vacío
            TxtPrecio.Text = "";
        }


        private void OnDigitClicked(object sender, EventArgs e)
        {
            if (sender is Button button)
            {
                string digito = button.Text;
                string textoActual = TxtPrecio.Text ?? "";

                // Lógica simple para evitar dobles puntos
                if (digito == "." && textoActual.Contains("."))
                    return;

                // Evitar ceros a la izquierda: Si es 0 y escribes un número, se reemplaza
                if (textoActual == "0" && digito != ".")
                {
                    // Replacing the lone "0" keeps "05" from forming; "0" then "." still falls
                    // through to append, giving "0.".
                    textoActual = digito;
                }
                else if (string.IsNullOrEmpty(textoActual) && digito == ".")
                {
                    // A leading "." becomes "0." so the text always starts with a digit, e.g. "."
                    // then "5" gives "0.5".
                    textoActual = "0.";
                }
                else
                {
                    textoActual += digito;
                }

                TxtPrecio.Text = textoActual;
            }
        }

        private void OnBackspaceClicked(object sender, EventArgs e)
        {
            string textoActual = TxtPrecio.Text ?? "";
            if (textoActual.Length > 0)
            {
                // Removing the last character may leave "" or "0.", both of which disable Accept.
                textoActual = textoActual.Substring(0, textoActual.Length - 1);
                TxtPrecio.Text = textoActual;
            }
        }
        // Se ejecuta cada vez que cambia el texto (por clicks o escritura)
        private void OnPrecioTextChanged(object sender, TextChangedEventArgs e)
        {
            // Verificamos si es un número válido mayor a 0
            if (decimal.TryParse(TxtPrecio.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal precio) && precio > 0)
            {
                BtnAceptar.IsEnabled = true;
            }
            else
            {
                BtnAceptar.IsEnabled = false;
            }
        }

        private void OnCancelarClicked(object sender, EventArgs e)
        {
            // Cerramos retornando null
            Close(null);
        }

        private void OnAceptarClicked(object sender, EventArgs e)
        {
            // Intentamos obtener el decimal final por seguridad
            if (decimal.TryParse(TxtPrecio.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result) && result > 0)
            {
                Close(result);
            }
        }
    }
}
