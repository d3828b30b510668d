// Stand-in for what Android gives MAUI to draw on: the main thread (Looper), its dispatcher, and a headless renderer
// (handlers for Window, NavigationPage and Page, since MAUI's own throw on net10.0) whose alerts go to the host.
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace Microsoft.Maui
{
    /// <summary>The app's main thread: one thread running posted work in order; also its SynchronizationContext and
    /// MAUI's dispatcher. A new one comes with each start of the app, as a new process would; the last one stops.</summary>
    public sealed class MainLooper : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        readonly BlockingCollection<Action> queue = new();
        int pending;

        public static MainLooper Current { get; private set; } = new();

        /// <summary>Stops the current main thread (what it still has to do is dropped) and starts a new one.</summary>
        public static MainLooper Start()
        {
            Current.queue.CompleteAdding();
            return Current = new MainLooper();
        }

        MainLooper()
        {
            Thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e) { Crashes.Enqueue(e); Console.Error.WriteLine("Crash on the main thread: " + e); }
                    finally { Interlocked.Decrement(ref pending); }
                }
            }) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public Thread Thread { get; }

        /// <summary>Exceptions that reached the main thread's loop (on Android they would end the app).</summary>
        public ConcurrentQueue<Exception> Crashes { get; } = new();

        public bool IsMainThread => Thread.CurrentThread == Thread;

        /// <summary>True while nothing is queued or running on the main thread.</summary>
        public bool IsIdle => Volatile.Read(ref pending) == 0;

        public void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            try { queue.Add(action); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref pending); } // stopped: the app is gone
        }

        /// <summary>Runs a function on the main thread and waits for its result (inline when already there).</summary>
        public T Run<T>(Func<T> function)
        {
            if (IsMainThread) return function();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() => { try { done.SetResult(function()); } catch (Exception e) { done.SetException(e); } });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Run(Action action) => Run(() => { action(); return 0; });

        public override void Post(SendOrPostCallback d, object? state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object? state) => Run(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        public bool IsDispatchRequired => !IsMainThread;

        public bool Dispatch(Action action) { Post(action); return true; }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Post(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new LooperTimer(this);

        public IDispatcher? GetForCurrentThread() => IsMainThread ? this : null;

        sealed class LooperTimer(MainLooper looper) : IDispatcherTimer
        {
            Timer? timer;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => timer != null;
            public event EventHandler? Tick;

            public void Start()
            {
                Stop();
                timer = new Timer(_ => looper.Post(() =>
                {
                    if (timer == null) return;
                    if (!IsRepeating) Stop();
                    Tick?.Invoke(this, EventArgs.Empty);
                }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop() { timer?.Dispose(); timer = null; }
        }
    }

    /// <summary>An alert, action sheet or prompt the app opened; the host answers it.</summary>
    public sealed class HostDialog
    {
        internal HostDialog(Page page, string kind, string? title, string? message, string?[] buttons, string? initialValue, Action<string?> answer)
        {
            Page = page; Kind = kind; Title = title; Message = message; Buttons = buttons.Where(b => b != null).ToArray()!;
            InitialValue = initialValue; this.answer = answer;
        }

        readonly Action<string?> answer;

        public Page Page { get; }
        /// <summary>"alert", "actionsheet" or "prompt".</summary>
        public string Kind { get; }
        public string? Title { get; }
        public string? Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        public string? InitialValue { get; }

        /// <summary>The open dialogs, oldest first.</summary>
        public static IReadOnlyList<HostDialog> Open { get { lock (open) return open.ToList(); } }

        static readonly List<HostDialog> open = new();

        /// <summary>Answers it: a button's text (an alert's accept or cancel, an action sheet's choice), a prompt's text, or null to cancel.</summary>
        public void Answer(string? reply)
        {
            lock (open) open.Remove(this);
            answer(reply);
        }

        internal static Task<T> Show<T>(Factory<T> make)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = make(r => done.TrySetResult(r));
            lock (open) open.Add(dialog);
            return done.Task;
        }

        internal delegate HostDialog Factory<T>(Action<T> setResult);

        internal static void Clear() { lock (open) open.Clear(); }
    }

    /// <summary>The services a window's MauiContext sees: the app's, with the stand-in handlers and the host's dialogs.</summary>
    sealed class StandInServices(IServiceProvider app) : IServiceProvider, IKeyedServiceProvider
    {
        readonly StandInHandlers handlers = new(app.GetRequiredService<IMauiHandlersFactory>());

        public object? GetService(Type serviceType) => serviceType == typeof(IMauiHandlersFactory) ? handlers : app.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => new Func<Page, AlertArguments, Task<bool>>((page, a) => HostDialog.Show<bool>(set =>
                new HostDialog(page, "alert", a.Title, a.Message, [a.Accept, a.Cancel], null, r => set(a.Accept != null && r == a.Accept)))),
            "Microsoft.Maui.Controls.DisplayActionSheet" => new Func<Page, ActionSheetArguments, Task<string>>((page, a) => HostDialog.Show<string>(set =>
                new HostDialog(page, "actionsheet", a.Title, null, [.. a.Buttons, a.Destruction, a.Cancel], null, r => set(r ?? a.Cancel!)))),
            "Microsoft.Maui.Controls.DisplayPrompt" => new Func<Page, PromptArguments, Task<string>>((page, a) => HostDialog.Show<string>(set =>
                new HostDialog(page, "prompt", a.Title, a.Message, [a.Accept, a.Cancel], a.InitialValue, r => set(r == a.Cancel ? null! : r!)))),
            _ => ((IKeyedServiceProvider)app).GetKeyedService(serviceType, serviceKey),
        };

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}");
    }

    /// <summary>The handlers factory: the stand-in handlers first, then MAUI's own.</summary>
    sealed class StandInHandlers(IMauiHandlersFactory inner) : IMauiHandlersFactory
    {
        static IElementHandler? Create(Type type) =>
            typeof(Application).IsAssignableFrom(type) ? new ApplicationStandInHandler()
            : typeof(Window).IsAssignableFrom(type) ? new WindowStandInHandler()
            : typeof(NavigationPage).IsAssignableFrom(type) ? new NavigationPageStandInHandler()
            : typeof(Page).IsAssignableFrom(type) ? new PageStandInHandler()
            : null;

        public IElementHandler? GetHandler(Type type) => Create(type) ?? inner.GetHandler(type);

        public IElementHandler? GetHandler<T>() where T : IElement => GetHandler(typeof(T));

        public Type? GetHandlerType(Type iview) => Create(iview)?.GetType() ?? inner.GetHandlerType(iview);

        public IMauiHandlersCollection GetCollection() => inner.GetCollection();

        public object? GetService(Type serviceType) => inner.GetService(serviceType);
    }

    /// <summary>The application: Quit finishes it (on Android the activities close and the process ends).</summary>
    sealed class ApplicationStandInHandler() : ElementHandler<IApplication, object>(new PropertyMapper<IApplication, ApplicationStandInHandler>(),
        new CommandMapper<IApplication, ApplicationStandInHandler> { ["Terminate"] = (h, app, _) => MauiApplication.Current.Finished = true })
    {
        protected override object CreatePlatformElement() => new object();
    }

    /// <summary>The window: its content and each modal page get a handler.</summary>
    sealed class WindowStandInHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowStandInHandler>
    {
        [nameof(IWindow.Content)] = (h, w) => w.Content?.ToHandler(h.MauiContext!),
    })
    {
        protected override object CreatePlatformElement() => new object();

        public override void SetVirtualView(IElement view)
        {
            base.SetVirtualView(view);
            if (view is Window window)
                window.ModalPushed += (_, e) => e.Modal.ToHandler(MauiContext!);
        }
    }

    /// <summary>A page: nothing to draw (the host reads its tree); laid out once on the tablet's screen, so OnSizeAllocated runs.</summary>
    sealed class PageStandInHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, PageStandInHandler>())
    {
        /// <summary>The screen the pages fill: a landscape tablet, in device-independent units.</summary>
        public static Size Screen { get; set; } = new(1280, 800);

        protected override object CreatePlatformView() => new object();

        public override void SetVirtualView(IView view)
        {
            base.SetVirtualView(view);
            view.Measure(Screen.Width, Screen.Height);
            view.Arrange(new Rect(Point.Zero, Screen));
        }
    }

    /// <summary>A NavigationPage: answers RequestNavigation by giving each page of the new stack a handler, then finishing.</summary>
    sealed class NavigationPageStandInHandler() : ViewHandler<IStackNavigationView, object>(
        new PropertyMapper<IStackNavigationView, NavigationPageStandInHandler>(),
        new CommandMapper<IStackNavigationView, NavigationPageStandInHandler>
        {
            [nameof(IStackNavigation.RequestNavigation)] = (h, view, arg) =>
            {
                var request = (NavigationRequest)arg!;
                foreach (var page in request.NavigationStack)
                    page.ToHandler(h.MauiContext!);
                MainLooper.Current.Post(() => view.NavigationFinished(request.NavigationStack));
            },
        })
    {
        protected override object CreatePlatformView() => new object();
    }
}
