// Stand-in of Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android and Xamarin.Forms.Visual.Material for
// Android): Forms.Init installs the platform services (main-thread dispatch on the main Looper, timers, the app's
// assemblies for DependencyService and [ExportRenderer], named sizes, system styles); FormsAppCompatActivity runs the
// Application through the activity's lifecycle; the renderer base classes that 002_ValleToDroid derives from, and
// Platform.CreateRendererWithContext, which the device uses to create the registered renderer of an element.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            IsInitialized = true;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Phone in this stub, while Xamarin.Forms picks Tablet on large
            // screens.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        sealed class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// The sizes and scaling are fixed in this stub, while Xamarin.Forms reads them from
            /// the device's display; 1080 by 2280 pixels at factor 3 gives 360 by 760 scaled.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 2280);

            public override Size ScaledScreenSize => new Size(360, 760);

            public override double ScalingFactor => 3;
        }

        sealed class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                // Each system style here is an empty Label style with no setters, while
                // Xamarin.Forms fills its system styles from the platform's text appearances.
                foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                    Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                    resources[key] = new Style(typeof(Label));
                return resources;
            }
        }
    }

    /// <summary>[assembly: ExportRenderer(typeof(element), typeof(renderer))]: the renderer Forms.Init registers.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target)
            : base(handler, target)
        {
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals)
            : base(handler, target, supportedVisuals)
        {
        }
    }

    public static class FormsMaterial
    {
        public static void Init(Context context, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Light in this stub, while Xamarin.Forms follows the system's night
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new FrameTicker();

        /// <summary>The Xamarin.Forms assemblies loaded in the app's process: Forms itself and those built on it (the app's own among them).</summary>
        public Assembly[] GetAssemblies()
        {
            var forms = typeof(Element).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a == forms || a.GetReferencedAssemblies().Any(r => r.Name == forms.GetName().Name)))
                .ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>The sizes of the Android platform, in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType)
                        || typeof(SearchBar).IsAssignableFrom(targetElementType) ? 18 : 14;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
            => new FolderStorage(Path.Combine(Xamarin.Essentials.DeviceStandIn.DataFolder, "files"));

        /// <summary>Opening a URI hands a VIEW intent to the system (the device shows it).</summary>
        public void OpenUriAction(Uri uri)
            => ActivityThread.Application.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        /// <summary>Runs the callback on the main thread after each interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                bool again;
                try
                {
                    again = callback();
                }
                catch
                {
                    timer.Dispose();
                    throw;
                }
                if (again)
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => ActivityThread.TopActivity?.Finish();

        /// <summary>Native views are measured by their text at the default text size.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            // Native views are not measured in this stub: the width is 8 per character plus 16,
            // capped by the constraint, and the height is always 40. For "Hello" the width is 5 ×
            // 8 + 16 = 56 when the constraint allows it.
            return new SizeRequest(new Size(Math.Min(widthConstraint, text.Length * 8 + 16), 40));
        }

        /// <summary>Frames every 16 ms while an animation runs; they do not count as the app's work.</summary>
        sealed class FrameTicker : Ticker
        {
            Timer timer;

            /// <summary>
            /// Frames come from a 16 ms thread timer posted to the main looper, while Xamarin.Forms
            /// on Android takes them from the platform's animation clock.
            /// </summary>
            protected override void EnableTimer()
                => timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(), work: false), null, 0, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        sealed class FolderStorage : IIsolatedStorageFile
        {
            readonly string root;

            public FolderStorage(string root) => this.root = root;

            string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
                => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
                => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }

    /// <summary>
    /// The activity that hosts a Xamarin.Forms Application: LoadApplication makes it the running app and its lifecycle
    /// sends the app OnStart, OnSleep and OnResume.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        bool started;
        bool stopped;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>The running Application.</summary>
        public Application FormsApplication { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication");
            FormsApplication = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            // The platform is there for every page that appears (so a page's alerts are shown).
            application.PageAppearing += (sender, page) => page.IsPlatformEnabled = true;
            if (application.MainPage != null)
                application.MainPage.IsPlatformEnabled = true;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && application.MainPage != null)
                    application.MainPage.IsPlatformEnabled = true;
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowPage(application.MainPage);
            };
            SubscribePopups();
            ShowPage(application.MainPage);
        }

        /// <summary>
        /// As Android's page renderers do: the page shown gets Appearing, and in a NavigationPage the page a push
        /// covers, or a pop removes, gets Disappearing.
        /// </summary>
        static void ShowPage(Page page)
        {
            if (page == null)
                return;
            page.SendAppearing();
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                navigation.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    navigation.CurrentPage?.SendAppearing();
                };
                navigation.PoppedToRoot += (sender, e) =>
                {
                    foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
                        popped.SendDisappearing();
                    navigation.CurrentPage?.SendAppearing();
                };
            }
        }

        /// <summary>DisplayAlert, DisplayActionSheet and DisplayPromptAsync of any page show a dialog.</summary>
        void SubscribePopups()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                var dialog = new AlertDialog(args.Title, args.Message) { OnCancel = () => args.SetResult(false) };
                if (args.Accept != null)
                    dialog.AddButton(args.Accept, () => args.SetResult(true));
                dialog.AddButton(args.Cancel, () => args.SetResult(false));
                dialog.Show();
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var dialog = new AlertDialog(args.Title, null) { OnCancel = () => args.SetResult(args.Cancel) };
                foreach (var button in args.Buttons)
                    dialog.AddButton(button, () => args.SetResult(button));
                if (args.Destruction != null)
                    dialog.AddButton(args.Destruction, () => args.SetResult(args.Destruction));
                if (args.Cancel != null)
                    dialog.AddButton(args.Cancel, () => args.SetResult(args.Cancel));
                dialog.Show();
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
            {
                var dialog = new PromptDialog(args.Title, args.Message, args.Placeholder, args.InitialValue) { OnCancel = () => args.SetResult(null) };
                dialog.AddButton(args.Accept, () => args.SetResult(dialog.Text));
                dialog.AddButton(args.Cancel, () => args.SetResult(null));
                dialog.Show();
            });
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                FormsApplication?.SendStart();
            }
            else if (stopped)
            {
                stopped = false;
                FormsApplication?.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            stopped = true;
            FormsApplication?.SendSleep();
        }

        /// <summary>Back goes to the page on top: a page that does not handle it is popped, the root leaves the app.</summary>
        public override void OnBackPressed()
        {
            var page = FormsApplication?.MainPage;
            if (page != null && page.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }
    }

    /// <summary>The dialog of DisplayPromptAsync: a text field and buttons.</summary>
    public class PromptDialog : AlertDialog
    {
        public PromptDialog(string title, string message, string placeholder, string text)
            : base(title, message)
        {
            Placeholder = placeholder;
            Text = text;
        }

        public string Placeholder { get; }

        public string Text { get; set; }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : FrameLayout, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context)
            : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context)
            : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer()
            : base(Forms.Context)
        {
        }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// The control is only stored here, while Xamarin.Forms also adds it as a child view of the
        /// renderer.
        /// </summary>
        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    /// <summary>A renderer whose native control is a text field that shows the element's text.</summary>
    public abstract class TextFieldRenderer<TView> : ViewRenderer<TView, EditText> where TView : View
    {
        protected TextFieldRenderer(Context context)
            : base(context)
        {
        }

        [Obsolete]
        protected TextFieldRenderer()
        {
        }

        protected abstract string ElementText { get; }

        /// <summary>
        /// A new EditText is made only for the first element that arrives, and its text is copied
        /// from ElementText on each change.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (Control == null && e.NewElement != null)
                SetNativeControl(new EditText(Context));
            if (Control != null)
                Control.Text = ElementText;
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null)
                Control.Text = ElementText;
        }
    }

    public class EntryRenderer : TextFieldRenderer<Entry>
    {
        public EntryRenderer(Context context)
            : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use EntryRenderer(Context) instead.")]
        public EntryRenderer()
        {
        }

        protected override string ElementText => Element?.Text;
    }

    public class EditorRenderer : TextFieldRenderer<Editor>
    {
        public EditorRenderer(Context context)
            : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use EditorRenderer(Context) instead.")]
        public EditorRenderer()
        {
        }

        protected override string ElementText => Element?.Text;
    }

    public class TimePickerRenderer : TextFieldRenderer<TimePicker>
    {
        public TimePickerRenderer(Context context)
            : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use TimePickerRenderer(Context) instead.")]
        public TimePickerRenderer()
        {
        }

        protected override string ElementText => Element == null ? null : DateTime.Today.Add(Element.Time).ToString(Element.Format ?? "t");
    }

    public class DatePickerRenderer : TextFieldRenderer<DatePicker>
    {
        public DatePickerRenderer(Context context)
            : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use DatePickerRenderer(Context) instead.")]
        public DatePickerRenderer()
        {
        }

        protected override string ElementText => Element?.Date.ToString(Element.Format ?? "d");

        /// <summary>The dialog a tap on the field opens (month 0 is January).</summary>
        protected virtual DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
            => new DatePickerDialog(Context, 0, (s, e) => Element.Date = e.Date, year, month, day);

        /// <summary>The user taps the field: the date dialog opens on the element's date.</summary>
        public DatePickerDialog OnClick()
        {
            // In this stub the tap is a public method that returns the dialog it shows, while
            // Xamarin.Forms opens the dialog from the field's click listener. Month is made
            // zero-based, so March, which is 3, goes in as 2.
            var date = Element.Date;
            var dialog = CreateDatePickerDialog(date.Year, date.Month - 1, date.Day);
            dialog.Show();
            return dialog;
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (Control == null && e.NewElement != null)
                SetNativeControl(new global::Android.Webkit.WebView(Context));
            // Only a UrlWebViewSource with a URL is loaded in this stub, and other sources such as
            // HTML show nothing, while Xamarin.Forms also loads HTML content.
            if (e.NewElement?.Source is UrlWebViewSource url && url.Url != null)
                Control.LoadUrl(url.Url);
            base.OnElementChanged(e);
        }
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element)
            => element != null && renderers.TryGetValue(element, out var renderer) ? renderer : null;

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            renderers.Remove(element);
            renderers.Add(element, renderer);
        }

        /// <summary>
        /// Creates the renderer registered for the element's type (by [ExportRenderer]) and attaches it; null when
        /// none is registered (the device draws such elements itself).
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            // Xamarin.Forms falls back to a default renderer when none is registered, while this
            // stub returns null.
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                return null;
            var withContext = type.GetConstructor(new[] { typeof(Context) });
            // A constructor that takes a Context is used first, and the parameterless one is the
            // fallback.
            var renderer = (IVisualElementRenderer)(withContext != null ? withContext.Invoke(new object[] { context }) : Activator.CreateInstance(type));
            renderer.SetElement(element);
            SetRenderer(element, renderer);
            return renderer;
        }
    }
}

namespace Xamarin.Forms.Material.Android
{
    public class MaterialDatePickerRenderer : DatePickerRenderer
    {
        public MaterialDatePickerRenderer(Context context)
            : base(context)
        {
        }
    }
}
