// Stand-in for LiveChartsCore.SkiaSharpView.Maui (not served here): the CartesianChart and PieChart views, only the
// bindable properties the app's XAML sets. The series and axes are the served LiveChartsCore.SkiaSharpView's own; the
// views keep them and draw nothing (the host shows no chart).
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;

namespace LiveChartsCore.SkiaSharpView.Maui
{
    public class CartesianChart : View
    {
        public static readonly BindableProperty SeriesProperty = BindableProperty.Create(nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart));
        public static readonly BindableProperty XAxesProperty = BindableProperty.Create(nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart));
        public static readonly BindableProperty YAxesProperty = BindableProperty.Create(nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart));

        public IEnumerable<ISeries>? Series { get => (IEnumerable<ISeries>?)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        public IEnumerable<ICartesianAxis>? XAxes { get => (IEnumerable<ICartesianAxis>?)GetValue(XAxesProperty); set => SetValue(XAxesProperty, value); }
        public IEnumerable<ICartesianAxis>? YAxes { get => (IEnumerable<ICartesianAxis>?)GetValue(YAxesProperty); set => SetValue(YAxesProperty, value); }
    }

    public class PieChart : View
    {
        public static readonly BindableProperty SeriesProperty = BindableProperty.Create(nameof(Series), typeof(IEnumerable<ISeries>), typeof(PieChart));

        public IEnumerable<ISeries>? Series { get => (IEnumerable<ISeries>?)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
    }
}

// The real package brings SkiaSharp's MAUI views; the app only names their namespaces (using lines), so these are empty.
namespace SkiaSharp.Views.Maui { internal static class NamespaceMarker { } }
namespace SkiaSharp.Views.Maui.Controls { internal static class NamespaceMarker { } }
