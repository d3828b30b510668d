/*
 * An on-screen keyboard popup that edits one text field and returns its text to whoever awaits the
 * popup. Character buttons append, backspace trims, cancel closes with null, and accept closes
 * with the text.
 */
using CommunityToolkit.Maui.Views;
using System;

namespace MauiApp6.Popups
{
    public partial class PaginaTecladoQWERTY : Popup
    {
        public PaginaTecladoQWERTY(string initialValue = "", bool isPassword = false)
        {
            InitializeComponent();

            // Precargar el valor inicial y modo del input
            TxtInput.Text = initialValue ?? "";
            TxtInput.IsPassword = isPassword;
        }

        private void OnCharClicked(object sender, EventArgs e)
        {
            if (sender is Button btn)
            {
                // Appends the button's whole label, so a multi-character label adds all its
                // characters.
                TxtInput.Text += btn.Text;
            }
        }

        private void OnBackspaceClicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(TxtInput.Text))
            {
                TxtInput.Text = TxtInput.Text.Substring(0, TxtInput.Text.Length - 1);
            }
        }

        private void OnCancelarClicked(object sender, EventArgs e)
        {
            Close(null); // Cerrar sin devolver nada
        }

        private void OnAceptarClicked(object sender, EventArgs e)
        {
            // Blank or whitespace-only input leaves the popup open, so accept does nothing until
            // real text exists.
            if (!string.IsNullOrWhiteSpace(TxtInput.Text))
            {
                Close(TxtInput.Text); // Devolver el texto ingresado
            }
        }
    }
}
