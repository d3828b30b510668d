/*
 * A reusable overlay view whose state is seven bindable properties: a message, an icon glyph and
 * color, a numeric progress value with its own text, and two visibility flags. Each CLR property
 * reads and writes its value through GetValue/SetValue on the matching static BindableProperty, so
 * bindings and code share one stored value. The view's layout comes from the companion XAML loaded
 * in the constructor.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MauiApp6.Controls
{
	public partial class ProgressOverlay : Microsoft.Maui.Controls.ContentView
	{	
		/// <summary>
		/// The wrappers only forward to the property store; any binding or change notification
		/// comes from the BindableProperty, not from these accessors.
		/// </summary>
		public string Mensaje { get=>(string)GetValue(MensajeProperty); set=>SetValue(MensajeProperty, value);}
		public string IconoGlyph { get=>(string)GetValue(IconoGlyphProperty); set=>SetValue(IconoGlyphProperty, value);}
		public Microsoft.Maui.Graphics.Color IconoColor { get=>(Microsoft.Maui.Graphics.Color)GetValue(IconoColorProperty); set=>SetValue(IconoColorProperty, value);}
		/// <summary>
		/// Any double is stored as given, with no clamping to a range.
		/// </summary>
		public double Progreso { get=>(double)GetValue(ProgresoProperty); set=>SetValue(ProgresoProperty, value);}
		public string ProgresoTexto { get=>(string)GetValue(ProgresoTextoProperty); set=>SetValue(ProgresoTextoProperty, value);}
		public bool MostrarAnimacion { get=>(bool)GetValue(MostrarAnimacionProperty); set=>SetValue(MostrarAnimacionProperty, value);}
		public bool MostrarProgreso { get=>(bool)GetValue(MostrarProgresoProperty); set=>SetValue(MostrarProgresoProperty, value);}

		public ProgressOverlay()
		{
			// Builds the XAML-defined children; the static properties below already exist by then,
			// since static fields initialize before any instance constructor.
			InitializeComponent();
		}
		/// <summary>
		/// Every property is registered with a two-way default binding mode.
		/// </summary>
		public static readonly Microsoft.Maui.Controls.BindableProperty MensajeProperty = Microsoft.Maui.Controls.BindableProperty.Create("Mensaje", typeof(string), typeof(MauiApp6.Controls.ProgressOverlay), "Cargando...", Microsoft.Maui.Controls.BindingMode.TwoWay);
		public static readonly Microsoft.Maui.Controls.BindableProperty IconoGlyphProperty = Microsoft.Maui.Controls.BindableProperty.Create("IconoGlyph", typeof(string), typeof(MauiApp6.Controls.ProgressOverlay), string.Empty, Microsoft.Maui.Controls.BindingMode.TwoWay);
		public static readonly Microsoft.Maui.Controls.BindableProperty IconoColorProperty = Microsoft.Maui.Controls.BindableProperty.Create("IconoColor", typeof(Microsoft.Maui.Graphics.Color), typeof(MauiApp6.Controls.ProgressOverlay), Microsoft.Maui.Graphics.Colors.Gray, Microsoft.Maui.Controls.BindingMode.TwoWay);
		/// <summary>
		/// The default is written as 0.0 so its type matches typeof(double); an int literal would
		/// not match the declared type.
		/// </summary>
		public static readonly Microsoft.Maui.Controls.BindableProperty ProgresoProperty = Microsoft.Maui.Controls.BindableProperty.Create("Progreso", typeof(double), typeof(MauiApp6.Controls.ProgressOverlay), 0.0, Microsoft.Maui.Controls.BindingMode.TwoWay);
		/// <summary>
		/// This text is stored separately from Progreso and is not computed from it here, so
		/// callers must keep the two in step.
		/// </summary>
		public static readonly Microsoft.Maui.Controls.BindableProperty ProgresoTextoProperty = Microsoft.Maui.Controls.BindableProperty.Create("ProgresoTexto", typeof(string), typeof(MauiApp6.Controls.ProgressOverlay), "0%", Microsoft.Maui.Controls.BindingMode.TwoWay);
		public static readonly Microsoft.Maui.Controls.BindableProperty MostrarAnimacionProperty = Microsoft.Maui.Controls.BindableProperty.Create("MostrarAnimacion", typeof(bool), typeof(MauiApp6.Controls.ProgressOverlay), true, Microsoft.Maui.Controls.BindingMode.TwoWay);
		public static readonly Microsoft.Maui.Controls.BindableProperty MostrarProgresoProperty = Microsoft.Maui.Controls.BindableProperty.Create("MostrarProgreso", typeof(bool), typeof(MauiApp6.Controls.ProgressOverlay), false, Microsoft.Maui.Controls.BindingMode.TwoWay);
	}
}
