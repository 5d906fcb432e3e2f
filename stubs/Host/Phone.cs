// Stand-in for the Android platform: the window, the UI thread, alerts and the launcher, with the pages of the
// app shown as text. Commands: NAME = text, tap TEXT, pick NAME N, check N, back; an empty line shows the screen.
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace Host;

public class Phone
{
    readonly UiThread ui = new UiThread();
    readonly StringBuilder output = new StringBuilder();
    Window window;
    IMauiContext context;

    public static Phone Start()
    {
        var phone = new Phone();
        SynchronizationContext.SetSynchronizationContext(phone.ui);
        DispatcherProvider.SetCurrent(phone.ui);
        typeof(Launcher).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { new HostLauncher(phone.output) });

        var app = LABMAS_APP.MauiProgram.CreateMauiApp();
        phone.context = new MauiContext(new HostServices(app.Services, phone.Alert));
        var application = app.Services.GetRequiredService<IApplication>();
        phone.window = (Window)application.CreateWindow(new ActivationState(phone.context));
        phone.Attach(phone.window);
        phone.Attach(phone.window.Page);
        ((IWindow)phone.window).Created();
        ((IWindow)phone.window).Activated();
        phone.ui.Pump();
        return phone;
    }

    Page Current => window.Page is NavigationPage navigation ? navigation.CurrentPage : window.Page;

    Task<bool> Alert(Page page, AlertArguments arguments)
    {
        output.AppendLine($"ALERT {arguments.Title}: {arguments.Message}");
        // Prints the alert and answers false at once, as if its cancel button were pressed,
        // whereas a MAUI alert waits for the user's choice.
        return Task.FromResult(false);
    }

    internal void Attach(IElement element)
    {
        if (element is Element item && item.Handler == null)
            item.Handler = new HostHandler(this, context);
    }

    /// <summary>Runs one typed command, lets the app's work settle, and returns what was printed and the screen.</summary>
    public string Command(string line)
    {
        output.Clear();
        string error = Run(line.Trim());
        if (error != null)
            output.AppendLine(error);
        ui.Pump();
        output.Append(Screen());
        return output.ToString();
    }

    string Run(string line)
    {
        var page = Current;
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (line.Length == 0)
            return null;
        if (line == "back")
            return ((IWindow)window).BackButtonClicked() ? null : "nothing to go back to";
        if (words[0] == "tap" && words.Length > 1)
        {
            string text = line.Substring(4).Trim();
            var button = Views(page).OfType<Button>().FirstOrDefault(b => b.Text == text && b.IsEnabled);
            if (button == null)
                return $"no button '{text}'";
            ((IButton)button).Clicked();
            return null;
        }
        if (words[0] == "pick" && words.Length == 3)
        {
            if (page.FindByName(words[1]) is not Picker picker)
                return $"no picker '{words[1]}'";
            if (!int.TryParse(words[2], out int index) || index < 0 || index >= picker.Items.Count)
                return $"no item {words[2]}";
            picker.SelectedIndex = index;
            return null;
        }
        if (words[0] == "check" && words.Length == 2)
        {
            var boxes = Views(page).OfType<CheckBox>().ToList();
            if (!int.TryParse(words[1], out int number) || number < 1 || number > boxes.Count)
                return $"no checkbox {words[1]}";
            boxes[number - 1].IsChecked = !boxes[number - 1].IsChecked;
            return null;
        }
        int equals = line.IndexOf('=');
        if (equals > 0)
        {
            string name = line.Substring(0, equals).Trim();
            string value = line.Substring(equals + 1).Trim();
            switch (page.FindByName(name))
            {
                case Entry entry:
                    entry.Text = value;
                    return null;
                case DatePicker date when DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day):
                    date.Date = day;
                    return null;
                case DatePicker:
                    return "dates are yyyy-MM-dd";
                default:
                    return $"no entry '{name}'";
            }
        }
        return "commands: NAME = text, tap TEXT, pick NAME N, check N, back";
    }

    static IEnumerable<Element> Views(Element element)
    {
        if (element is VisualElement visual && !visual.IsVisible)
            yield break;
        yield return element;
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            foreach (var view in Views(child))
                yield return view;
    }

    /// <summary>The current page as text: its title, then its visible elements in order.</summary>
    public string Screen()
    {
        var page = Current;
        var names = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .Select(f => (Field: f, Value: f.GetValue(page))).Where(f => f.Value is Element)
            .ToDictionary(f => f.Value, f => f.Field.Name);
        var screen = new StringBuilder();
        screen.AppendLine($"=== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ===");
        int boxes = 0;
        foreach (string line in Lines(page, names, ref boxes))
            screen.AppendLine(line);
        screen.AppendLine();
        return screen.ToString();
    }

    static List<string> Lines(Element element, Dictionary<object, string> names, ref int boxes)
    {
        var lines = new List<string>();
        if (element is VisualElement visual && !visual.IsVisible)
            return lines;
        names.TryGetValue(element, out string name);
        switch (element)
        {
            case Label label:
                if (!string.IsNullOrEmpty(label.Text))
                    lines.Add(label.Text);
                return lines;
            case Entry entry:
                lines.Add($"{name}: {entry.Text}");
                return lines;
            case DatePicker date:
                lines.Add($"{name}: {date.Date:yyyy-MM-dd}");
                return lines;
            case Button button:
                lines.Add($"[{button.Text}]");
                return lines;
            case CheckBox box:
                lines.Add($"{++boxes}.[{(box.IsChecked ? "x" : " ")}]");
                return lines;
            case Picker picker:
                lines.Add($"{name} ({picker.Title}):");
                for (int i = 0; i < picker.Items.Count; i++)
                    lines.Add($"  {(i == picker.SelectedIndex ? ">" : " ")} {i}. {picker.Items[i]}");
                return lines;
            case CollectionView collection:
                foreach (object item in collection.ItemsSource ?? Array.Empty<object>())
                {
                    var row = (Element)collection.ItemTemplate.CreateContent();
                    row.BindingContext = item;
                    lines.AddRange(Lines(row, names, ref boxes));
                }
                return lines;
        }
        var children = ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().ToList();
        IEnumerable<IEnumerable<Element>> rows = element switch
        {
            Grid => children.GroupBy(c => Grid.GetRow(c)).OrderBy(g => g.Key),
            HorizontalStackLayout => new[] { children },
            _ => children.Select(c => new[] { c }),
        };
        foreach (var row in rows)
        {
            var parts = new List<List<string>>();
            foreach (var child in row)
                parts.Add(Lines(child, names, ref boxes));
            var cells = parts.SelectMany(p => p).ToList();
            if (parts.All(p => p.Count <= 1) && cells.Count > 0)
                lines.Add(string.Join("  ", cells));
            else
                lines.AddRange(cells);
        }
        return lines;
    }

    /// <summary>The UI thread: work posted to it runs on the thread that pumps it.</summary>
    class UiThread : SynchronizationContext, IDispatcherProvider, IDispatcher
    {
        readonly System.Collections.Concurrent.BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
        readonly Thread thread = Thread.CurrentThread;
        int operations;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>Runs posted work until none has come for half a second and no async handler is still running.</summary>
        public void Pump()
        {
            // Gives up after 60 seconds even with work still queued, while Android's main loop
            // keeps running.
            var limit = DateTime.UtcNow.AddSeconds(60);
            while (DateTime.UtcNow < limit)
            {
                if (queue.TryTake(out var work, 500))
                    work.Callback(work.State);
                else if (Volatile.Read(ref operations) <= 0)
                    return;
            }
        }

        public IDispatcher GetForCurrentThread() => this;
        public bool IsDispatchRequired => Thread.CurrentThread != thread;
        public bool Dispatch(Action action) { Post(_ => action(), null); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            // The action is only queued once the delay ends, so it runs at the next Pump rather
            // than at its due time if nothing is pumping then.
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }
        /// <summary>
        /// Throws, unlike MAUI's platform dispatchers, which return a working timer, so page code
        /// that starts a dispatcher timer fails here.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException("no timers on the host");
    }

    /// <summary>The handler of the window and of every page: it completes navigation at once.</summary>
    class HostHandler : IViewHandler
    {
        readonly Phone phone;

        public HostHandler(Phone phone, IMauiContext context) { this.phone = phone; MauiContext = context; }

        public IMauiContext MauiContext { get; private set; }
        public IElement VirtualView { get; private set; }
        IView IViewHandler.VirtualView => VirtualView as IView;
        public object PlatformView => null;
        public object ContainerView => null;
        public bool HasContainer { get; set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void DisconnectHandler() => VirtualView = null;
        /// <summary>
        /// Reports no size and does no layout, unlike MAUI's platform handlers, which measure and
        /// place native views; PlatformView is null for the same reason.
        /// </summary>
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
        public void PlatformArrange(Rect frame) { }

        public void Invoke(string command, object args)
        {
            // Finishes every stack navigation at once without animation; any other command, which
            // a platform handler would act on, is ignored.
            if (command == nameof(IStackNavigation.RequestNavigation) && args is NavigationRequest request)
            {
                foreach (var page in request.NavigationStack)
                    phone.Attach(page);
                ((IStackNavigation)VirtualView).NavigationFinished(request.NavigationStack);
            }
        }
    }

    /// <summary>The app's services, with the alert that the host shows.</summary>
    class HostServices : IKeyedServiceProvider
    {
        const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";
        readonly IKeyedServiceProvider services;
        readonly Func<Page, AlertArguments, Task<bool>> alert;

        public HostServices(IServiceProvider services, Func<Page, AlertArguments, Task<bool>> alert)
        {
            this.services = (IKeyedServiceProvider)services;
            this.alert = alert;
        }

        public object GetService(Type serviceType) => services.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) =>
            AlertKey.Equals(serviceKey) && serviceType == alert.GetType() ? alert : services.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"no service {serviceType} keyed {serviceKey}");
    }

    /// <summary>Opens nothing: it prints what the phone would open.</summary>
    class HostLauncher : ILauncher
    {
        readonly StringBuilder output;

        public HostLauncher(StringBuilder output) { this.output = output; }

        /// <summary>
        /// Answers true for any address, unlike MAUI's Launcher, which asks the platform whether
        /// some app can open it.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

        public Task<bool> OpenAsync(Uri uri)
        {
            // Prints the address and reports success without opening anything, where MAUI's
            // Launcher hands it to another app.
            output.AppendLine($"OPEN {(uri.IsFile ? uri.LocalPath : uri.ToString())}");
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            output.AppendLine($"OPEN {request.File.FullPath}");
            return Task.FromResult(true);
        }
    }
}
