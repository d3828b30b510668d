using CommunityToolkit.Maui.Views;
using MauiApp6.Popups;

namespace MauiApp6.Popups;

public partial class PaginaTecladoNumerico : Popup
{
    // CONSTRUCTOR: Recibe un valor para rellenar la caja al inicio
    public PaginaTecladoNumerico(string initialValue = "", bool isPassword = false)
    {
        // This must run before TxtInput is used, since it creates the named controls.
        InitializeComponent();

        // 1. Poner el texto inicial
        TxtInput.Text = initialValue ?? "";
        
        // 2. Si es contraseña, pues que se vean puntitos
        TxtInput.IsPassword = isPassword;
    }

    // --- EVENTO: Al tocar 7, 8, 9, 4, 5, 6... ---
    void OnDigitClicked(object sender, EventArgs e)
    {
        if (sender is Button btn)
        {
            // The button's label is appended as-is, so each digit button's Text must be only its
            // digit. The entry is read-only, so only these buttons change it.
            TxtInput.Text += btn.Text;
        }
    }

    // --- EVENTO: Al tocar el punto ---
    void OnDotClicked(object sender, EventArgs e)
    {
        // Si está vacío, ponemos "0." automático
        if (string.IsNullOrEmpty(TxtInput.Text))
        {
            // A leading dot becomes "0." so the text never starts with a bare ".".
            TxtInput.Text = "0.";
        }
        // Solo permitimos un punto por número
        else if (!TxtInput.Text.Contains(".")) 
        {
            // The single-dot rule also covers an initial value that already contains a dot.
            TxtInput.Text += ".";
        }
    }

    // --- EVENTO: Al tocar Borrar (<-) ---
    void OnBackspaceClicked(object sender, EventArgs e)
    {
        // Without this guard, empty text would call Substring(0, -1) and throw.
        if (!string.IsNullOrEmpty(TxtInput.Text))
        {
            // Borramos el último carácter
            TxtInput.Text = TxtInput.Text.Substring(0, TxtInput.Text.Length - 1);
        }
    }

    // --- EVENTO: Al tocar Cancelar ---
    void OnCancelarClicked(object sender, EventArgs e)
    {
        Close(null); // Cierra y devuelve nulo (no hay cambios)
    }

    // --- EVENTO: Al tocar Aceptar ---
    async void OnAceptarClicked(object sender, EventArgs e)
    {
        // Si está vacío, no dejamos aceptar
        if (string.IsNullOrWhiteSpace(TxtInput.Text))
        {
            // Blank or whitespace-only text leaves the popup open, so the caller only ever gets
            // null (cancel) or non-blank text.
            return; 
        }

        Close(TxtInput.Text); // Cierra y devuelve el texto escrito
    }
}
