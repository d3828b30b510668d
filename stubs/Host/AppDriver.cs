// The host's hands and eyes: starts the app as Android does, reads the current page as text and touches its controls.
// Program.cs and the tests both drive the app through it.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Android.Runtime;

namespace MauiApp6.Host;

public sealed class AppDriver
{
    AppDriver(MainLooper looper, MauiApplication application, MauiAppCompatActivity activity) { this.looper = looper; Application = application; Activity = activity; }

    readonly MainLooper looper;

    public MauiApplication Application { get; }

    public MauiAppCompatActivity Activity { get; }

    public Window Window => (Window)Activity.MauiWindow!;

    /// <summary>Starts the app as the Android host does: MainApplication, then MainActivity.</summary>
    public static AppDriver Start(string? dataDirectory = null) =>
        Start(() => new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer),
            // src/MainActivity.cs is not built yet; once it is, this is () => new MainActivity().
            () => (MauiAppCompatActivity)Activator.CreateInstance(typeof(MauiProgram).Assembly.GetType("MauiApp6.MainActivity")
                ?? throw new InvalidOperationException("MauiApp6.MainActivity is not built yet"))!, dataDirectory);

    /// <summary>Starts the given application and activity on the main thread (data folder: the given one, else MAUIAPP6_DATA or ./appdata).</summary>
    public static AppDriver Start(Func<MauiApplication> createApplication, Func<MauiAppCompatActivity> createActivity, string? dataDirectory = null)
    {
        if (dataDirectory != null) Environment.SetEnvironmentVariable("MAUIAPP6_DATA", dataDirectory);
        var looper = MainLooper.Start();
        var application = looper.Run(() => { var a = createApplication(); a.OnCreate(); return a; });
        var activity = looper.Run(() => { var a = createActivity(); a.PerformCreate(); return a; });
        var driver = new AppDriver(looper, application, activity);
        driver.Settle();
        return driver;
    }

    int toastsSeen = CommunityToolkit.Maui.Alerts.Toast.Shown.Count;

    /// <summary>A touch: runs on the main thread, then waits for the app to settle; the screen then shows the toasts it raised.
    /// While a dialog is open only the dialog takes touches.</summary>
    void Act(Action touch, bool onDialog = false)
    {
        if (!onDialog && Dialog is { } open) throw new InvalidOperationException($"The {open.Kind} \"{open.Title}\" is open: answer it first");
        toastsSeen = CommunityToolkit.Maui.Alerts.Toast.Shown.Count;
        Run(touch);
        Settle();
    }

    /// <summary>Runs code on the app's main thread.</summary>
    public T Run<T>(Func<T> function) => looper.Run(function);

    public void Run(Action action) => looper.Run(action);

    /// <summary>Waits until the main thread has had nothing to do for a moment; throws if the app crashed.</summary>
    public void Settle(int timeoutMs = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        for (int quiet = 0; quiet < 3 && DateTime.UtcNow < end;)
        {
            Thread.Sleep(15);
            quiet = looper.IsIdle ? quiet + 1 : 0;
        }
        if (looper.Crashes.TryDequeue(out var crash))
            throw new InvalidOperationException("The app crashed: " + crash.Message, crash);
    }

    /// <summary>Waits until the screen shows the text; returns the screen.</summary>
    public string WaitFor(string text, int timeoutMs = 10000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (true)
        {
            Settle();
            var screen = Screen();
            if (screen.Contains(text, StringComparison.OrdinalIgnoreCase)) return screen;
            if (DateTime.UtcNow > end) throw new TimeoutException($"\"{text}\" did not appear. The screen:\n{screen}");
            Thread.Sleep(50);
        }
    }

    /// <summary>The page on top: the last modal (a popup too), else the window's page, down to a NavigationPage's current page.</summary>
    public Page CurrentPage => Run(() =>
    {
        var page = Window.Navigation.ModalStack.LastOrDefault() ?? Window.Page!;
        while (page is IPageContainer<Page> { CurrentPage: { } inner }) page = inner;
        return page;
    });

    /// <summary>The dialog waiting for an answer (alert, action sheet or prompt), if any.</summary>
    public HostDialog? Dialog => HostDialog.Open.LastOrDefault();

    /// <summary>The screen as text: the page's title and toolbar, its controls one a line, then the open dialog.</summary>
    public string Screen() => Run(() =>
    {
        var page = CurrentPage;
        var text = new StringBuilder($"== {page.Title} ==\n");
        foreach (var item in page.ToolbarItems) text.Append($"[{item.Text}] (toolbar)\n");
        foreach (var line in Lines(page)) text.Append(line).Append('\n');
        foreach (var toast in CommunityToolkit.Maui.Alerts.Toast.Shown.Skip(toastsSeen)) text.Append($"(toast) {toast}\n");
        foreach (var dialog in HostDialog.Open)
        {
            text.Append($"-- {dialog.Kind}: {dialog.Title} --\n");
            if (!string.IsNullOrEmpty(dialog.Message)) text.Append(dialog.Message).Append('\n');
            if (dialog.Kind == "prompt") text.Append($"\"{dialog.InitialValue}\" ");
            text.Append(string.Join(" ", dialog.Buttons.Select(b => $"[{b}]"))).Append('\n');
        }
        return text.ToString();
    });

    /// <summary>Taps a control (button, switch, tappable card, list row, swipe item, toolbar item) by its x:Name or text;
    /// with a row, the control inside the list row that shows that text.</summary>
    public void Tap(string target, string? row = null)
    {
        Act(() =>
        {
            var toolbarItem = CurrentPage.ToolbarItems.FirstOrDefault(t => t.Text == target);
            if (toolbarItem != null) { ((IMenuItemController)toolbarItem).Activate(); return; }
            var found = Find(target, row == null ? null : RowShowing(row).View);
            for (Element? e = found; e != null && e is not Page; e = Row(e)?.Owner ?? e.Parent)
            {
                if (e is VisualElement { IsEnabled: false }) throw new InvalidOperationException($"{target} is disabled");
                if (TapOn(e)) return;
                if (Row(e) is { } row && row.Select()) return;
            }
            throw new InvalidOperationException($"{target} is not something to tap");
        });
    }

    /// <summary>Types text into an entry, editor or search bar, found by x:Name, placeholder, text, or the label before it.</summary>
    public void Type(string target, string text)
    {
        Act(() =>
        {
            var input = InputAt(target);
            Focus(input);
            input.Text = text;
        });
    }

    InputView? focused;

    /// <summary>A touch on a text field moves the focus to it (its Focused event, and the last one's Unfocused).</summary>
    void Focus(InputView input)
    {
        if (focused == input) return;
        if (focused != null) ((IView)focused).IsFocused = false;
        ((IView)(focused = input)).IsFocused = true;
    }

    /// <summary>Presses the keyboard's return key in an entry, editor or search bar.</summary>
    public void Enter(string target)
    {
        Act(() =>
        {
            switch (InputAt(target))
            {
                case Entry entry: entry.SendCompleted(); break;
                case Editor editor: editor.SendCompleted(); break;
                case SearchBar bar: bar.OnSearchButtonPressed(); break;
            }
        });
    }

    /// <summary>Picks the list row (CollectionView) that shows the text.</summary>
    public void Pick(string rowText)
    {
        Act(() =>
        {
            var row = RowShowing(rowText);
            // A tap gesture on the row takes the touch; else the list selects the row.
            if (Descendants(row.View).FirstOrDefault(Tappable) is { } card) TapOn(card);
            else if (!row.Select()) throw new InvalidOperationException($"The row \"{rowText}\" cannot be picked");
        });
    }

    /// <summary>Chooses an item in a picker (or a date "yyyy-MM-dd" in a date picker, found by its name or the date it shows).</summary>
    public void Select(string target, string item)
    {
        Act(() =>
        {
            switch (Find(target))
            {
                case Picker picker:
                    var index = picker.Items.IndexOf(item);
                    if (index < 0) index = picker.Items.ToList().FindIndex(i => i.Contains(item, StringComparison.OrdinalIgnoreCase));
                    if (index < 0) throw new InvalidOperationException($"{target} has no item \"{item}\"");
                    picker.SelectedIndex = index;
                    break;
                case DatePicker date: date.Date = DateTime.Parse(item); break;
                default: throw new InvalidOperationException($"{target} is not a picker");
            }
        });
    }

    /// <summary>Answers the open dialog: one of its buttons, or the text for a prompt (its cancel button cancels it).</summary>
    public void Answer(string reply)
    {
        var dialog = Dialog ?? throw new InvalidOperationException("No dialog is open");
        if (dialog.Kind != "prompt" && !dialog.Buttons.Contains(reply))
            throw new InvalidOperationException($"The dialog has no button \"{reply}\"; it has {string.Join(", ", dialog.Buttons)}");
        Act(() => dialog.Answer(reply), onDialog: true);
    }

    /// <summary>Presses Android's Back key: it cancels an open dialog, else goes back.</summary>
    public void Back()
    {
        if (Dialog is { } open) Act(() => open.Answer(null), onDialog: true);
        else Act(Activity.PerformBack);
    }

    /// <summary>Puts this many kilograms on the scales' pan (every stand-in scale reports it).</summary>
    public static void SetWeight(double kg) => StandInDevices.Weight = kg;

    /// <summary>Finds a control on the current page by x:Name, then by its text, placeholder or title (exact, then contained).</summary>
    public Element Find(string target, Element? within = null) => Run(() =>
    {
        var page = CurrentPage;
        if (within == null && Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(page) != null && page.FindByName(target) is Element named && Visible(named)) return named;
        var all = Descendants(within ?? page).ToList();
        target = Glyphs(target)!;
        return all.FirstOrDefault(e => e.StyleId == target || e.AutomationId == target)
            ?? all.FirstOrDefault(e => TextOf(e) == target)
            ?? all.FirstOrDefault(e => TextOf(e)?.Contains(target, StringComparison.OrdinalIgnoreCase) == true)
            ?? throw new InvalidOperationException($"Nothing on the page is named or shows \"{target}\"");
    });

    ListRow RowShowing(string text) =>
        AllRows(CurrentPage).FirstOrDefault(r => r.Text == text) ?? AllRows(CurrentPage).FirstOrDefault(r => r.Text.Contains(text, StringComparison.OrdinalIgnoreCase))
        ?? throw new InvalidOperationException($"No list row shows \"{text}\"");

    InputView InputAt(string target)
    {
        var found = Find(target);
        var input = found as InputView ?? Descendants(CurrentPage).SkipWhile(e => e != found).OfType<InputView>().FirstOrDefault()
            ?? throw new InvalidOperationException($"{target} is not a text field");
        if (!input.IsEnabled || input.IsReadOnly) throw new InvalidOperationException($"{target} does not take text");
        return input;
    }

    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    bool TapOn(Element e)
    {
        switch (e)
        {
            case InputView input: Focus(input); return true;
            case Button button: button.SendClicked(); return true;
            case ImageButton button: button.SendClicked(); return true;
            case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return true;
            case RadioButton radio: radio.IsChecked = true; return true;
            case SwipeItem swipe: ((Microsoft.Maui.ISwipeItem)swipe).OnInvoked(); return true;
        }
        var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
        if (tap == null) return false;
        SendTapped.Invoke(tap, [e, null]);
        return true;
    }

    static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static bool Visible(Element e) => e switch { VisualElement v => v.IsVisible, SwipeItem s => s.IsVisible, _ => true };

    /// <summary>What a control shows, on one line (null for containers).</summary>
    static string? TextOf(Element e) => e switch
    {
        // An icon-only label that takes a tap (a back arrow) reads as its glyphs, as an icon-only button does.
        Label l => (l.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : l.Text) is var t && Readable(t) is { } words ? words : Tappable(l) ? Glyphs(t) : null,
        Button b => Glyphs(b.Text),
        ImageButton { Source: FontImageSource icon } => Glyphs(icon.Glyph),
        SwipeItem s => s.Text,
        RadioButton r => r.Content?.ToString(),
        InputView i => string.IsNullOrEmpty(i.Placeholder) ? i.Text : i.Placeholder,
        Picker p => p.Title,
        DatePicker d => $"{d.Date:yyyy-MM-dd}",
        _ => null,
    };

    /// <summary>The text without icon-font glyphs (private-use characters), which show pictures, not words.</summary>
    static string? Readable(string? text) =>
        text == null ? null : new string(text.Where(c => c < '\uE000' || c > '\uF8FF').ToArray()).Trim() is { Length: > 0 } t ? t : null;

    /// <summary>An icon-only button's glyphs written as U+XXXX, so it can be read and tapped.</summary>
    static string? Glyphs(string? text) =>
        text == null ? null : string.Concat(text.Select(c => c is >= '\uE000' and <= '\uF8FF' ? $"U+{(int)c:X4}" : c.ToString()));

    /// <summary>A control described on one line.</summary>
    static string? Describe(Element e)
    {
        string name = string.IsNullOrEmpty(e.StyleId) ? "" : e.StyleId + " ";
        string off = e is VisualElement { IsEnabled: false } ? " (disabled)" : "";
        return e switch
        {
            Label => TextOf(e),
            Button b => $"[{TextOf(b)}]{off}",
            ImageButton b => $"[{name}{TextOf(b) ?? (b.Source as FileImageSource)?.File}]{off}",
            SwipeItem s => $"[{s.Text}] (swipe)",
            InputView i => $"{e.GetType().Name} {name}\"{(i is Entry { IsPassword: true } ? new string('•', i.Text?.Length ?? 0) : i.Text)}\"" +
                (string.IsNullOrEmpty(i.Text) && !string.IsNullOrEmpty(i.Placeholder) ? $" ({i.Placeholder})" : "") + off,
            Switch s => $"Switch {name}{(s.IsToggled ? "on" : "off")}{off}",
            RadioButton r => $"({(r.IsChecked ? "o" : " ")}) {r.Content}{off}",
            Picker p => $"Picker {name}{p.Title}: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")}{off}",
            DatePicker d => $"DatePicker {name}{d.Date:yyyy-MM-dd}{off}",
            ActivityIndicator { IsRunning: true } => "(busy)",
            ProgressBar bar => $"Progress {bar.Progress:P0}",
            _ => null,
        };
    }

    static bool Interactive(Element e) => e is Button or ImageButton or InputView or Switch or RadioButton or Picker or DatePicker or ItemsView or SwipeItem;

    /// <summary>The screen lines of an element: a control per line, a tappable card or a list row as one line.</summary>
    static IEnumerable<string> Lines(Element e)
    {
        if (!Visible(e)) yield break;
        if (Describe(e) is { } line) { yield return line; yield break; }
        if (e is not Page && Tappable(e) && !Descendants(e).Skip(1).Any(Interactive))
        {
            yield return $"[> {(Join(e) is { Length: > 0 } text ? text : e.StyleId ?? ((e as Image)?.Source as FileImageSource)?.File)}]" +
                (e is VisualElement { IsEnabled: false } ? " (disabled)" : "");
            yield break;
        }
        if (e is ItemsView items)
        {
            yield return string.IsNullOrEmpty(e.StyleId) ? "List:" : $"List {e.StyleId}:";
            foreach (var part in Parts(items))
                foreach (var l in Row(part) is { } row ? [$"{(row.Selected ? "*" : "-")} {row.Text}"] : Lines(part)) yield return "  " + l;
            if (items.EmptyView is string empty && !Rows(items).Any()) yield return "  " + empty;
            yield break;
        }
        foreach (var child in Children(e))
            foreach (var l in Lines(child)) yield return l;
    }

    static string Join(Element e) => string.Join(" | ", Descendants(e).Select(Describe).Where(d => d != null));

    static IEnumerable<Element> Children(Element e) => e switch
    {
        ItemsView items => Parts(items),
        SwipeView swipe => new object[] { swipe.Content }.Concat(new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }.SelectMany(i => i)).OfType<Element>(),
        IVisualTreeElement tree => tree.GetVisualChildren().OfType<Element>(),
        _ => [],
    };

    /// <summary>The element and every visible element under it, list rows included, in reading order.</summary>
    static IEnumerable<Element> Descendants(Element e)
    {
        if (!Visible(e)) yield break;
        yield return e;
        foreach (var child in Children(e))
            foreach (var d in Descendants(child)) yield return d;
    }

    /// <summary>A list's header, rows, and empty view when it has no rows.</summary>
    static IEnumerable<Element> Parts(ItemsView items)
    {
        if (items is StructuredItemsView { Header: Element header }) yield return header;
        var rows = Rows(items).ToList();
        foreach (var row in rows) yield return row.View;
        if (rows.Count == 0 && items.EmptyView is Element empty)
        {
            empty.Parent ??= items;
            yield return empty;
        }
    }

    static IEnumerable<ListRow> AllRows(Element root) => Descendants(root).OfType<ItemsView>().SelectMany(Rows);

    static readonly ConditionalWeakTable<Element, ListRow> rowOfView = new();
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, ListRow>> rowsOfList = new();

    static ListRow? Row(Element e) => rowOfView.TryGetValue(e, out var row) ? row : null;

    /// <summary>The rows a list shows, each made from its item template once and kept, like a realised cell.</summary>
    static IEnumerable<ListRow> Rows(ItemsView itemsView)
    {
        var kept = rowsOfList.GetOrCreateValue(itemsView);
        if (itemsView.ItemsSource == null) yield break;
        foreach (var item in itemsView.ItemsSource.Cast<object>().ToList())
        {
            var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
            if (item == null || !kept.TryGetValue(item, out var row) || row.Template != template)
            {
                var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.Parent = itemsView;
                row = new ListRow(itemsView, view, item, () => SelectItem(itemsView, item), template);
                if (item != null) kept[item] = row;
                rowOfView.AddOrUpdate(view, row);
            }
            yield return row;
        }
    }

    static bool SelectItem(ItemsView list, object? item)
    {
        if (list is not SelectableItemsView selectable || selectable.SelectionMode == SelectionMode.None) return false;
        if (selectable.SelectionMode == SelectionMode.Single) selectable.SelectedItem = item;
        else if (!selectable.SelectedItems.Contains(item!)) selectable.SelectedItems.Add(item!);
        else selectable.SelectedItems.Remove(item!);
        return true;
    }

    sealed class ListRow(Element owner, View view, object? item, Func<bool> select, DataTemplate? template = null)
    {
        public Element Owner => owner;
        public View View => view;
        public DataTemplate? Template => template;
        public bool Select() => select();
        public string Text => Join(view);
        public bool Selected => owner switch
        {
            SelectableItemsView { SelectionMode: SelectionMode.Single } s => Equals(s.SelectedItem, item),
            SelectableItemsView { SelectionMode: SelectionMode.Multiple } s => s.SelectedItems.Contains(item!),
            _ => false,
        };
    }
}
