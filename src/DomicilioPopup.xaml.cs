using System;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
namespace MauiApp6;
public partial class DomicilioPopup : Popup {
    public DomicilioPopup() {
        InitializeComponent();
        Opened += (s, e) =>
        {
            Dispatcher.Dispatch(async () =>
            {
                await Task.Delay(100);
                EditorObservaciones.Focus();
            });
        };
#if ANDROID
        if (EditorObservaciones.Handler?.PlatformView is Android.Widget.EditText editText)
        {
            editText.ShowSoftInputOnFocus = false;
            return;
        }
        EditorObservaciones.HandlerChanged += (s, e) =>
        {
            if (EditorObservaciones.Handler?.PlatformView is Android.Widget.EditText nativeEditText)
            {
                nativeEditText.ShowSoftInputOnFocus = false;
            }
        };
#endif
    }

    private void OnCancelarClicked(object sender, EventArgs e) {
        Close(null);
    }

    private void OnAceptarClicked(object sender, EventArgs e) {
        string texto = EditorObservaciones.Text?.Trim() ?? string.Empty;
        Close(texto);
    }

    private void OnCharClicked(object sender, EventArgs e) {
        if (sender is Button boton)
        {
            string caracter = boton.Text;
            EditorObservaciones.Text = EditorObservaciones.Text + caracter;
        }
    }

    private void OnSpaceClicked(object sender, EventArgs e) {
        EditorObservaciones.Text = EditorObservaciones.Text + " ";
    }

    private void OnBackspaceClicked(object sender, EventArgs e) {
        string texto = EditorObservaciones.Text ?? string.Empty;
        if (texto.Length > 0)
        {
            EditorObservaciones.Text = texto.Substring(0, texto.Length - 1);
        }
    }
}
