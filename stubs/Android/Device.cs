/*
 * The device stand-in: Android's part in running the app, on the console. It runs one main thread
 * whose SynchronizationContext, timers and animation ticker drive Xamarin.Forms, puts the current
 * page on a 1280 x 800 landscape screen and sends it Appearing and Disappearing. Once the main
 * thread has been idle for half a second after each command it prints the current page: every
 * visible element in tree order with a number, its x:Name or field name, its type and its text,
 * list rows too, and the alerts, prompts and action sheets waiting for an answer.
 *
 * Touch commands, one a line: tap N|NAME, type N|NAME TEXT, pick N|NAME ITEM, menu N|NAME ITEM
 * ACTION, pinch N|NAME, swipe N|NAME left|right|up|down|left-up..., answer accept|cancel|TEXT, back,
 * wait SECONDS, show.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;

[assembly: Dependency(typeof(SystemResources))]

namespace Android.Host
{
    public sealed class AndroidDevice : IDisposable
    {
        public const int ScreenWidth = 1280, ScreenHeight = 800;

        internal static AndroidDevice Current { get; private set; }
        internal MainLoop Loop { get; }

        readonly TextWriter _output;
        readonly TimeSpan _idle;
        readonly StringBuilder _printed = new StringBuilder();
        Screen _screen;
        Exception _crash;

        AndroidDevice(TextWriter output, TimeSpan idle)
        {
            _output = output;
            _idle = idle;
            Loop = new MainLoop(e =>
            {
                _crash = e;
                Print("*** the app stopped: " + e);
            });
        }

        /// <summary>
        /// Starts the activity as Android starts an app: a new instance, then OnCreate. The first
        /// screen is printed once the main thread is idle.
        /// </summary>
        public static AndroidDevice Launch(Type activityType, TextWriter output, double idleSeconds = 0.5)
        {
            // Timers and network answers come back on pool threads: keep some free for them.
            ThreadPool.GetMinThreads(out int workers, out int io);
            ThreadPool.SetMinThreads(Math.Max(workers, 8), io);
            // Android gives an app a home of its own as its personal folder; here that is $HOME.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Environment.GetEnvironmentVariable("HOME"));
            var device = new AndroidDevice(output, TimeSpan.FromSeconds(idleSeconds));
            Current = device;
            device.Loop.Post(() => ((Activity)Activator.CreateInstance(activityType)).Create(null));
            device.Settle();
            return device;
        }

        /// <summary>
        /// Runs the device with touch commands read from input until it ends. Returns 1 when the app
        /// stopped with an error.
        /// </summary>
        public static int RunConsole(Type activityType, TextReader input, TextWriter output)
        {
            try
            {
                using (var device = Launch(activityType, output))
                {
                    string line;
                    while ((line = input.ReadLine()) != null)
                    {
                        if (line.Trim().Length > 0)
                            device.Run(line.Trim());
                    }
                }
                return 0;
            }
            catch (InvalidOperationException)
            {
                return 1;
            }
        }

        /// <summary>
        /// Runs one touch command and returns what the device printed for it, ending with the screen.
        /// </summary>
        public string Run(string command)
        {
            lock (_printed) _printed.Clear();
            Print("> " + command);
            string verb = command.Split(' ')[0];
            if (verb == "wait")
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(command.Substring(4).Trim(), System.Globalization.CultureInfo.InvariantCulture)));
            else if (verb != "show")
            {
                string error = Loop.Invoke(() => _screen.Command(command));
                if (error != null) Print("? " + error);
            }
            Settle();
            lock (_printed) return _printed.ToString();
        }

        internal void Print(string line)
        {
            lock (_printed)
            {
                _output.WriteLine(line);
                _output.Flush();
                _printed.AppendLine(line);
            }
        }

        void Settle()
        {
            while (_crash == null && !Loop.IdleFor(_idle))
                Thread.Sleep(20);
            if (_crash == null && _screen != null)
                Print(Loop.Invoke(() => _screen.Render()));
            if (_crash != null)
                throw new InvalidOperationException("The app stopped with an error.", _crash);
        }

        internal void InitForms()
        {
            Device.PlatformServices = new DevicePlatformServices(this);
            Device.Info = new LandscapeScreen();
            // The idiom is always Tablet here, unlike Android, where Forms chooses phone or tablet
            // from the screen's smallest width.
            Device.SetIdiom(TargetIdiom.Tablet);
            Ticker.SetDefault(new DeviceTicker(Loop));
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        internal void LoadApplication(Application application)
        {
            Application.Current = application;
            _screen = new Screen(application);
            Loop.AfterEach = _screen.Update;
            application.SendStart();
        }

        public void Dispose()
        {
            _screen?.Dispose();
            Loop.Stop();
            if (Current == this) Current = null;
        }
    }

    /// <summary>
    /// The main thread: one queue of work, with timers that post to it.
    /// </summary>
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly HashSet<Timer> _timers = new HashSet<Timer>();
        readonly Thread _thread;
        readonly Action<Exception> _crashed;
        int _pending;
        DateTime _lastWork = DateTime.UtcNow;

        internal Action AfterEach;

        public MainLoop(Action<Exception> crashed)
        {
            _crashed = crashed;
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            try
            {
                _queue.Add(action);
            }
            catch (InvalidOperationException)
            {
                // The device is off: work posted now is never run.
                Interlocked.Decrement(ref _pending);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) d(state);
            else Invoke(() => { d(state); return 0; });
        }

        public T Invoke<T>(Func<T> function)
        {
            T result = default(T);
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = function(); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            return result;
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                    return;
                }
                lock (_timers) _timers.Remove(timer);
                timer.Dispose();
            }));
            lock (_timers) _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public bool IdleFor(TimeSpan idle)
        {
            return Volatile.Read(ref _pending) == 0 && DateTime.UtcNow - _lastWork >= idle;
        }

        public void Stop()
        {
            _queue.CompleteAdding();
            lock (_timers)
            {
                foreach (var timer in _timers) timer.Dispose();
                _timers.Clear();
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    _crashed(e);
                }
                finally
                {
                    _lastWork = DateTime.UtcNow;
                    Interlocked.Decrement(ref _pending);
                }
            }
        }
    }

    /// <summary>
    /// Animation frames, sixty a second on the main thread while an animation runs.
    /// </summary>
    sealed class DeviceTicker : Ticker
    {
        readonly MainLoop _loop;
        int _run;

        public DeviceTicker(MainLoop loop)
        {
            _loop = loop;
        }

        protected override void EnableTimer()
        {
            int run = ++_run;
            _loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (run != _run) return false;
                SendSignals();
                return true;
            });
        }

        protected override void DisableTimer()
        {
            _run++;
        }
    }

    sealed class LandscapeScreen : DeviceInfo
    {
        public LandscapeScreen()
        {
            CurrentOrientation = DeviceOrientation.Landscape;
        }

        /// <summary>
        /// A fixed 1280 x 800 screen with a scaling of 1, so scaled and pixel sizes are equal,
        /// unlike an Android device, which reports its own size and density.
        /// </summary>
        public override Size PixelScreenSize => new Size(AndroidDevice.ScreenWidth, AndroidDevice.ScreenHeight);
        public override Size ScaledScreenSize => PixelScreenSize;
        public override double ScalingFactor => 1;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    sealed class DevicePlatformServices : IPlatformServices
    {
        readonly AndroidDevice _device;

        public DevicePlatformServices(AndroidDevice device)
        {
            _device = device;
        }

        public bool IsInvokeRequired => !_device.Loop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light, unlike Android, which reports the system's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) { _device.Loop.Post(action); }
        public Ticker CreateTicker() { return new DeviceTicker(_device.Loop); }
        public Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }
        public string GetHash(string input) { return GetMD5Hash(input); }
        public string GetMD5Hash(string input) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))); }
        public Color GetNamedColor(string name) { return Color.Default; }
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { return new HttpClient().GetStreamAsync(uri, cancellationToken); }
        /// <summary>
        /// This throws, unlike Android, where Forms provides a per-app isolated store.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException("No isolated storage on this device."); }
        /// <summary>
        /// The address is only printed, where Android would start an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) { _device.Print("[browser] " + uri); }
        /// <summary>
        /// This only prints, and the app and its main loop keep running, unlike Android, where the
        /// activity is finished.
        /// </summary>
        public void QuitApplication() { _device.Print("[the app closed]"); }
        public void StartTimer(TimeSpan interval, Func<bool> callback) { _device.Loop.StartTimer(interval, callback); }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        /// <summary>
        /// Text takes about 0.6 of its font size a character and wraps at the width it is given;
        /// other views ask for 40 x 40.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = view.GetType().GetProperty("Text")?.GetValue(view) as string;
            // This is an estimate rather than a measurement of a native view as on Android. For
            // example, 20 characters at 14 want 168 wide; given 100, they wrap to 2 lines of 21
            // and return 100 x 42.
            if (text == null) return new SizeRequest(new Size(40, 40));
            double fontSize = view.GetType().GetProperty("FontSize")?.GetValue(view) as double? ?? 14;
            double width = Math.Max(text.Length, 1) * fontSize * 0.6, height = fontSize * 1.5;
            if (width > widthConstraint)
            {
                height *= Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, height));
        }
    }

    /// <summary>
    /// The screen and its touch: shows the current page and turns commands into the events a
    /// finger would raise.
    /// </summary>
    sealed class Screen : IDisposable
    {
        readonly Application _app;
        readonly List<object> _dialogs = new List<object>();
        readonly HashSet<Page> _hooked = new HashSet<Page>();
        List<Element> _numbered = new List<Element>();
        Dictionary<Element, string> _names = new Dictionary<Element, string>();
        Page _current;

        public Screen(Application app)
        {
            _app = app;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, Show);
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, Show);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, Show);
        }

        /// <summary>
        /// As on Android, a dialog shows only for a page that is still on the screen's navigation
        /// stack; one from a page already gone is never shown or answered.
        /// </summary>
        void Show(Page page, object dialog)
        {
            if (page == _app.MainPage || (_app.MainPage is NavigationPage navigation && navigation.Navigation.NavigationStack.Contains(page)))
                _dialogs.Add(dialog);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        /// <summary>
        /// After each piece of work: when another page has become current, the old one disappears
        /// and the new one is enabled, laid out on the screen and appears.
        /// </summary>
        public void Update()
        {
            Page page = _app.MainPage;
            while (page is NavigationPage navigation)
                page = navigation.CurrentPage;
            if (page == _current) return;

            _current?.SendDisappearing();
            _current = page;
            if (page == null) return;
            Enable(page);
            if (_hooked.Add(page))
                page.DescendantAdded += (sender, e) => Enable(e.Element);
            page.Layout(new Rectangle(0, 0, AndroidDevice.ScreenWidth, AndroidDevice.ScreenHeight));
            page.SendAppearing();
        }

        static void Enable(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
                visual.FocusChangeRequested += (sender, e) =>
                {
                    SetFocus((VisualElement)sender, e.Focus);
                    e.Result = true;
                };
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                Enable(child);
        }

        static void SetFocus(VisualElement element, bool focus)
        {
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focus);
        }

        #region Showing

        public string Render()
        {
            var screen = new StringBuilder();
            var names = _names = Names();
            _numbered = new List<Element>();
            screen.AppendLine("== " + (_current == null ? "(no page)" : _current.GetType().Name) + " ==");
            if (_current != null)
                foreach (Element child in ((IElementController)_current).LogicalChildren)
                    Show(child, 0, names, screen);
            foreach (object dialog in _dialogs)
                screen.AppendLine(Describe(dialog));
            return screen.ToString().TrimEnd();
        }

        void Show(Element element, int depth, Dictionary<Element, string> names, StringBuilder screen)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            _numbered.Add(element);
            screen.AppendLine(string.Format("{0,4} {1}{2}", _numbered.Count, new string(' ', depth * 2), Describe(element, names)));

            if (element is ListView list)
            {
                foreach (var row in Rows(list))
                {
                    if (row.Header is ViewCell header && header.View != null)
                    {
                        screen.AppendLine(string.Format("     {0}- group {1}", new string(' ', depth * 2 + 2), row.Group + 1));
                        Show(header.View, depth + 2, names, screen);
                    }
                    string menu = row.Cell.ContextActions.Count > 0 ? "  (menu: " + string.Join(", ", row.Cell.ContextActions.Select(m => m.Text)) + ")" : "";
                    screen.AppendLine(string.Format("     {0}- row {1}{2}", new string(' ', depth * 2 + 2), row.Label, menu));
                    if (row.Cell is ViewCell viewCell && viewCell.View != null)
                        Show(viewCell.View, depth + 2, names, screen);
                }
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
                Show(child, depth + 1, names, screen);
        }

        static string Describe(Element element, Dictionary<Element, string> names)
        {
            var line = new StringBuilder();
            if (names.TryGetValue(element, out string name)) line.Append(name).Append(' ');
            line.Append(element.GetType().Name);

            if (element.GetType().GetProperty("Text")?.GetValue(element) is string text && text.Length > 0)
                line.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            else if (element is InputView input && !string.IsNullOrEmpty(input.Placeholder))
                line.Append(" (placeholder \"").Append(input.Placeholder).Append("\")");
            ImageSource source = (element as Image)?.Source ?? (element as Button)?.ImageSource;
            if (source is FileImageSource file) line.Append(" [").Append(file.File).Append(']');
            if (element is VisualElement visual)
            {
                if (!visual.IsEnabled) line.Append(" (disabled)");
                if (visual.IsFocused) line.Append(" (focused)");
            }
            return line.ToString();
        }

        static string Describe(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    return "[alert] " + alert.Title + ": " + alert.Message + "  (accept: " + alert.Accept + ", cancel: " + alert.Cancel + ")";
                case PromptArguments prompt:
                    return "[prompt] " + prompt.Title + ": " + prompt.Message + "  (accept: " + prompt.Accept + ", cancel: " + prompt.Cancel + ")";
                default:
                    var sheet = (ActionSheetArguments)dialog;
                    return "[action sheet] " + sheet.Title + ": " + string.Join(" | ", sheet.Buttons) + "  (cancel: " + sheet.Cancel + ")";
            }
        }

        /// <summary>
        /// The x:Name or field name of each element, from the fields of the app's own views and
        /// pages that hold it.
        /// </summary>
        Dictionary<Element, string> Names()
        {
            var names = new Dictionary<Element, string>();
            var owners = new List<Element>();
            if (_current != null) Collect(_current, owners);
            foreach (Element owner in owners)
            {
                for (Type type = owner.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(owner) is Element held && !names.ContainsKey(held))
                            names[held] = field.Name.StartsWith("<") ? field.Name.Substring(1, field.Name.IndexOf('>') - 1) : field.Name;
                    }
                }
            }
            return names;
        }

        static void Collect(Element element, List<Element> all)
        {
            all.Add(element);
            foreach (Element child in ((IElementController)element).LogicalChildren)
                Collect(child, all);
            if (element is ListView list)
                foreach (var row in Rows(list))
                    if (row.Cell is ViewCell viewCell && viewCell.View != null) Collect(viewCell.View, all);
        }

        sealed class Row
        {
            public int Group, Index;
            public Cell Cell, Header;
            public string Label;
        }

        static IEnumerable<Row> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (int i = 0; i < items.Count; i++)
                    yield return new Row { Group = -1, Index = i, Cell = items[i], Label = (i + 1).ToString() };
                yield break;
            }
            for (int g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                for (int i = 0; i < group.Count; i++)
                    yield return new Row { Group = g, Index = i, Cell = group[i], Header = i == 0 ? group.HeaderContent : null, Label = (g + 1) + "." + (i + 1) };
            }
        }

        #endregion

        #region Touch

        /// <summary>
        /// Runs one command on the main thread; returns a message when the command can't be done.
        /// </summary>
        public string Command(string command)
        {
            string[] words = command.Split(new[] { ' ' }, 3);
            string rest = words.Length > 2 ? words[2].Trim().Trim('"') : "";
            try
            {
                switch (words[0])
                {
                    case "tap": Tap(Find(words)); break;
                    case "type": Type(Find(words), rest); break;
                    case "pick": Pick(Find(words), rest, null); break;
                    case "menu":
                        int last = rest.LastIndexOf(' ');
                        if (last < 0) return "menu needs an item and an action";
                        Pick(Find(words), rest.Substring(0, last).Trim().Trim('"'), rest.Substring(last + 1));
                        break;
                    case "pinch": Pinch(Find(words)); break;
                    case "swipe": Swipe(Find(words), rest); break;
                    case "answer": Answer(command.Substring(6).Trim()); break;
                    case "back": _app.MainPage.SendBackButtonPressed(); break;
                    default: return "unknown command " + words[0];
                }
                return null;
            }
            catch (ArgumentException e)
            {
                return e.Message;
            }
        }

        Element Find(string[] words)
        {
            if (words.Length < 2) throw new ArgumentException(words[0] + " needs an element number or name");
            string target = words[1];
            if (int.TryParse(target, out int number))
            {
                if (number < 1 || number > _numbered.Count) throw new ArgumentException("no element " + number + " on the screen");
                return _numbered[number - 1];
            }
            Render();
            Element found = _numbered.FirstOrDefault(e => _names.TryGetValue(e, out string name) && name == target);
            if (found == null) throw new ArgumentException("no element named " + target + " on the screen");
            return found;
        }

        /// <summary>
        /// A finger on the middle of the element: the topmost visible view there, and then its
        /// parents, as far as one takes the touch.
        /// </summary>
        static IEnumerable<Element> Touched(Element element)
        {
            if (element is VisualElement target)
            {
                Rectangle bounds = Bounds(target);
                Point middle = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
                VisualElement under;
                while ((under = ((IElementController)element).LogicalChildren.OfType<VisualElement>()
                    .LastOrDefault(child => child.IsVisible && Bounds(child).Contains(middle))) != null)
                    element = under;
            }
            for (Element e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsEnabled) yield break;
                if (!(e is VisualElement input && input.InputTransparent)) yield return e;
            }
        }

        static Rectangle Bounds(VisualElement element)
        {
            double x = 0, y = 0;
            for (Element e = element; e is VisualElement visual && !(e is Page); e = e.Parent)
            {
                x += visual.X + visual.TranslationX;
                y += visual.Y + visual.TranslationY;
            }
            return new Rectangle(x, y, element.Width, element.Height);
        }

        static void Tap(Element element)
        {
            foreach (Element e in Touched(element))
            {
                // A button raises only Clicked here, without the Pressed and Released that a touch
                // on an Android button raises first.
                if (e is Button button)
                {
                    ((IButtonController)button).SendClicked();
                    return;
                }
                if (e is Cell cell && cell.Parent is ListView list)
                {
                    Row row = Rows(list).First(r => r.Cell == cell);
                    Tap(list, row);
                    return;
                }
                var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps != null && taps.Count > 0)
                {
                    // Every tap recognizer on the view fires whatever its NumberOfTapsRequired,
                    // unlike Android, where one that needs two taps fires only on a double tap.
                    foreach (var tap in taps) tap.SendTapped((View)e);
                    return;
                }
            }
        }

        static void Type(Element element, string text)
        {
            var input = element as InputView ?? Descendants(element).OfType<InputView>().FirstOrDefault();
            if (input == null) throw new ArgumentException("no text box there");
            SetFocus(input, true);
            // The keys come after what focusing set in motion on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The whole text is set at once, so TextChanged fires a single time, unlike typing
                // on Android, which changes the text one key at a time.
                input.Text = text;
                if (input is Entry entry) ((IEntryController)entry).SendCompleted();
                if (input is Editor editor) ((IEditorController)editor).SendCompleted();
                SetFocus(input, false);
            });
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (Element below in Descendants(child)) yield return below;
            }
        }

        static void Pick(Element element, string item, string action)
        {
            var list = element as ListView ?? Descendants(element).OfType<ListView>().FirstOrDefault();
            if (list == null) throw new ArgumentException("no list there");
            Row row = Rows(list).FirstOrDefault(r => r.Label == item || Texts(r.Cell).Contains(item));
            if (row == null) throw new ArgumentException("no row " + item + " in the list");
            if (action == null)
            {
                Tap(list, row);
                return;
            }
            MenuItem menuItem = row.Cell.ContextActions.FirstOrDefault(m => m.Text == action);
            if (menuItem == null) throw new ArgumentException("the row has no " + action);
            ((IMenuItemController)menuItem).Activate();
        }

        static void Tap(ListView list, Row row)
        {
            if (row.Group < 0) list.NotifyRowTapped(row.Index, row.Cell);
            else list.NotifyRowTapped(row.Group, row.Index, row.Cell);
        }

        static List<string> Texts(Cell cell)
        {
            var texts = new List<string>();
            if (cell is ViewCell viewCell && viewCell.View != null)
                foreach (Element e in new[] { viewCell.View }.Concat(Descendants(viewCell.View)))
                    if (e.GetType().GetProperty("Text")?.GetValue(e) is string text) texts.Add(text);
            return texts;
        }

        static void Pinch(Element element)
        {
            foreach (Element e in Touched(element))
            {
                var pinch = (e as View)?.GestureRecognizers.OfType<PinchGestureRecognizer>().FirstOrDefault();
                if (pinch == null) continue;
                var center = new Point(0.5, 0.5);
                IPinchGestureController controller = pinch;
                controller.SendPinchStarted(e, center);
                // A closing pinch reports its scale since the last update, more than once.
                controller.SendPinch(e, 0.9, center);
                controller.SendPinch(e, 0.9, center);
                controller.SendPinchEnded(e);
                return;
            }
        }

        static void Swipe(Element element, string direction)
        {
            double x = direction.Contains("left") ? -100 : direction.Contains("right") ? 100 : 0;
            double y = direction.Contains("up") ? -100 : direction.Contains("down") ? 100 : 0;
            if (x == 0 && y == 0) throw new ArgumentException("swipe left, right, up or down, or across as left-up");
            foreach (Element e in Touched(element))
            {
                var pan = (e as View)?.GestureRecognizers.OfType<PanGestureRecognizer>().FirstOrDefault();
                if (pan == null) continue;
                IPanGestureController controller = pan;
                controller.SendPanStarted(e, 1);
                // A single update moves 100 along each moving axis, unlike a finger on Android,
                // which sends many small updates as it moves; a diagonal moves both axes at once.
                controller.SendPan(e, x, y, 1);
                controller.SendPanCompleted(e, 1);
                return;
            }
        }

        void Answer(string answer)
        {
            if (_dialogs.Count == 0) throw new ArgumentException("no dialog is waiting");
            object dialog = _dialogs[0];
            _dialogs.RemoveAt(0);
            switch (dialog)
            {
                case AlertArguments alert:
                    alert.SetResult(answer == "accept" || answer == alert.Accept);
                    break;
                case PromptArguments prompt:
                    prompt.SetResult(answer == "cancel" ? null : answer == "accept" ? prompt.InitialValue ?? "" : answer);
                    break;
                default:
                    var sheet = (ActionSheetArguments)dialog;
                    sheet.SetResult(answer == "cancel" ? sheet.Cancel : answer);
                    break;
            }
        }

        #endregion
    }
}
