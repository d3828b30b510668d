using MauiApp6.Services;

namespace MauiApp6.Pages.IA;

/// <summary>
/// A plain chat with the back-end assistant: each question and its answer are appended to the conversation.
/// </summary>
public partial class ChatIAPage : ContentPage
{
    private readonly ApiService _apiService = new ApiService();

    public ChatIAPage()
    {
        InitializeComponent();
    }

    private async void OnEnviarClicked(object sender, EventArgs e)
    {
        var pregunta = TxtPregunta.Text?.Trim();
        if (string.IsNullOrEmpty(pregunta)) return;

        TxtPregunta.Text = string.Empty;
        BtnEnviar.IsEnabled = false;
        LblConversacion.Text += $"Tú: {pregunta}\n";
        // ApiService never throws: an error comes back as the answer text.
        LblConversacion.Text += $"IA: {await _apiService.PreguntarIAAsync(pregunta)}\n\n";
        BtnEnviar.IsEnabled = true;
    }
}
