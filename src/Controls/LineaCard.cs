/*
 * The image binds to ImgSource and the text to NombreLinea on the card's BindingContext. The card
 * never changes IsSelected itself: a tap only runs Command with CommandParameter, and the
 * highlight follows whatever the bound object reports.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;

namespace MauiApp6.Controls;

/// <summary>
/// Chip de línea (categoría); su BindingContext es Lineas y se ilumina cuando IsSelected.
/// </summary>
public class LineaCard : ContentView
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LineaCard));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(LineaCard));

    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

    public LineaCard()
    {
        var imagen = new Image { Aspect = Aspect.AspectFit, HeightRequest = 40 };
        imagen.SetBinding(Image.SourceProperty, "ImgSource");
        var nombre = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
        nombre.SetBinding(Label.TextProperty, "NombreLinea");

        var borde = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = 10 },
            StrokeThickness = 2,
            Stroke = Colors.Transparent,
            BackgroundColor = Colors.White,
            Padding = 4,
            WidthRequest = 110,
            Content = new VerticalStackLayout { Children = { imagen, nombre } }
        };
        // While IsSelected is true the border turns blue with a light-blue fill. When it goes
        // false, the transparent stroke and white background return; this happens live only if the
        // bound object raises change notification.
        var seleccionada = new DataTrigger(typeof(Border)) { Binding = new Binding("IsSelected"), Value = true };
        seleccionada.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = new SolidColorBrush(Color.FromArgb("#2196F3")) });
        seleccionada.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#E3F2FD") });
        borde.Triggers.Add(seleccionada);

        var tap = new TapGestureRecognizer();
        // A null Command, or one whose CanExecute returns false, makes the tap do nothing.
        tap.Tapped += (s, e) => { if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter); };
        GestureRecognizers.Add(tap);
        Content = borde;
    }
}
