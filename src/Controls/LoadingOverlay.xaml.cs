/*
 * A reusable MAUI view for a loading state that exposes three bindable properties (message text,
 * icon glyph and icon color) so callers can set them directly or through bindings and styles. The
 * code-behind only registers these properties and builds the view from its XAML in the
 * constructor.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MauiApp6.Controls
{
    public partial class LoadingOverlay : ContentView
    {
        /// <summary>
        /// Shows "Cargando..." when no caller sets or binds a message.
        /// </summary>
        public static readonly BindableProperty MensajeProperty =
            BindableProperty.Create(
                nameof(Mensaje),
                typeof(string),
                typeof(LoadingOverlay),
                "Cargando...");
        /// <summary>
        /// Empty by default, so no glyph is given until one is set.
        /// </summary>
        public static readonly BindableProperty IconoGlyphProperty =
            BindableProperty.Create(
                propertyName: nameof(IconoGlyph),
                returnType: typeof(string),
                declaringType: typeof(LoadingOverlay),
                defaultValue: string.Empty);

        /// <summary>
        /// Gray applies until a color is set or bound.
        /// </summary>
        public static readonly BindableProperty IconoColorProperty =
            BindableProperty.Create(
                propertyName: nameof(IconoColor),
                returnType: typeof(Color),
                declaringType: typeof(LoadingOverlay),
                defaultValue: Colors.Gray);

        /// <summary>
        /// Reads and writes go through the bindable property store, so a bound value and a directly
        /// set value share one source.
        /// </summary>
        public string Mensaje
        {
            get => (string)GetValue(MensajeProperty);
            set => SetValue(MensajeProperty, value);
        }
        public string IconoGlyph
        {
            get => (string)GetValue(IconoGlyphProperty);
            set => SetValue(IconoGlyphProperty, value);
        }

        public Color IconoColor
        {
            get => (Color)GetValue(IconoColorProperty);
            set => SetValue(IconoColorProperty, value);
        }
        public LoadingOverlay()
        {
            // Builds the view's content from its XAML markup.
            InitializeComponent();
        }
    }
}
