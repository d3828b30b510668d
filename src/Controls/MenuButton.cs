/*
 * Builds a menu card whose icon, text and colours bind to the control's own bindable properties. A
 * tap on an enabled card raises Tapped and then runs Command, so either or both can be used by the
 * page that hosts it.
 */
using System.Windows.Input;

namespace MauiApp6.Controls
{
    /// <summary>
    /// Menu card: an icon (MaterialIcons glyph) and a text; a tap raises Tapped and runs Command.
    /// </summary>
    public class MenuButton : ContentView
    {
        public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(MenuButton), string.Empty);
        public static readonly BindableProperty CardBackgroundColorProperty = BindableProperty.Create(nameof(CardBackgroundColor), typeof(Color), typeof(MenuButton), Colors.White);
        public static readonly BindableProperty PrimaryColorProperty = BindableProperty.Create(nameof(PrimaryColor), typeof(Color), typeof(MenuButton), Colors.Black);
        public static readonly BindableProperty IconGlyphProperty = BindableProperty.Create(nameof(IconGlyph), typeof(string), typeof(MenuButton), string.Empty);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuButton));

        public string ButtonText { get => (string)GetValue(ButtonTextProperty); set => SetValue(ButtonTextProperty, value); }
        public Color CardBackgroundColor { get => (Color)GetValue(CardBackgroundColorProperty); set => SetValue(CardBackgroundColorProperty, value); }
        public Color PrimaryColor { get => (Color)GetValue(PrimaryColorProperty); set => SetValue(PrimaryColorProperty, value); }
        public string IconGlyph { get => (string)GetValue(IconGlyphProperty); set => SetValue(IconGlyphProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        /// <summary>
        /// Raised on every tap while the control is enabled, whether or not a Command is set.
        /// </summary>
        public event EventHandler Tapped;

        public MenuButton()
        {
            var icono = new Label { FontFamily = "MaterialIcons", FontSize = 24, VerticalOptions = LayoutOptions.Center };
            // These bindings use source: this, so they follow the control's own properties rather
            // than the BindingContext inherited from the page.
            icono.SetBinding(Label.TextProperty, new Binding(nameof(IconGlyph), source: this));
            icono.SetBinding(Label.TextColorProperty, new Binding(nameof(PrimaryColor), source: this));
            var texto = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            texto.SetBinding(Label.TextProperty, new Binding(nameof(ButtonText), source: this));
            texto.SetBinding(Label.TextColorProperty, new Binding(nameof(PrimaryColor), source: this));
            var tarjeta = new Border { Padding = new Thickness(15, 12), StrokeThickness = 0, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 12 }, Content = new HorizontalStackLayout { Spacing = 12, Children = { icono, texto } } };
            tarjeta.SetBinding(BackgroundColorProperty, new Binding(nameof(CardBackgroundColor), source: this));
            Content = tarjeta;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                // A disabled card ignores the tap entirely: neither Tapped nor Command runs.
                if (!IsEnabled) return;
                // Tapped fires before Command, so handlers of the event run first.
                Tapped?.Invoke(this, EventArgs.Empty);
                // The command always receives null, both in CanExecute and in Execute.
                if (Command?.CanExecute(null) == true) Command.Execute(null);
            };
            GestureRecognizers.Add(tap);
        }
    }
}
