// Stand-in for CommunityToolkit.Maui (not served here): EventToCommandBehavior, only the members the app's XAML sets.
// When the named event of the attached view fires, Command runs; the behavior takes the view's BindingContext.
using System.Reflection;
using System.Windows.Input;

namespace CommunityToolkit.Maui.Behaviors
{
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        EventInfo? eventInfo;
        Delegate? handler;

        public string? EventName { get => (string?)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName ?? "")
                ?? throw new ArgumentException($"EventToCommandBehavior: no event '{EventName}'");
            handler = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!
                .CreateDelegate(eventInfo.EventHandlerType!, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo?.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object? sender, EventArgs e) => BindingContext = ((BindableObject)sender!).BindingContext;

        void OnEvent(object? sender, EventArgs e)
        {
            // Here the command always gets null for both CanExecute and Execute, while the
            // CommunityToolkit.Maui behavior passes its CommandParameter or, when none is set, the
            // event arguments (run through EventArgsConverter if one is given).
            if (Command?.CanExecute(null) == true) Command.Execute(null);
        }
    }
}
