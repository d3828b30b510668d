// Stand-in for CommunityToolkit.Maui (not served here): Toast, only the members the app calls.
// A shown toast's text is kept in Toast.Shown, where the host reads it.
namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public interface IToast
    {
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public class Toast : IToast
    {
        static readonly List<string> shown = new();

        public static IReadOnlyList<string> Shown => shown;

        public string Text { get; private init; } = "";
        public ToastDuration Duration { get; private init; }
        public double TextSize { get; private init; }

        public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new Toast { Text = message, Duration = duration, TextSize = textSize };

        public Task Show(CancellationToken token = default)
        {
            lock (shown) shown.Add(Text);
            return Task.CompletedTask;
        }
    }
}
