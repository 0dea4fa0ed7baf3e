// The device stand-in: the phone the app runs on. It launches the app's launcher activity (MainActivity) as Android
// does, draws the current screen as text and works the screen and the phone's own parts from commands. It is the
// renderer and the device; it adds nothing to the app.
//
// Usage (tests; one phone per process, so put tests that use it in [Collection("Phone")]):
//     var phone = Phone.Start(Phone.NewDataFolder());   // the process's first Start installs the app afresh there;
//                                                       // later Starts relaunch it on the same data (a saved
//                                                       // session signs in again: sign out through the app)
//     phone.Run("wait 4");                              // timers run; returns the screen after the step
//     phone.Run("type 2 ana@mail.com");                 // numbers are those of the last Screen()/Run() (if
//                                                       // that screen has gone, it answers so, as a phone would)
//     phone.Run("tap 5");
//     Assert.Contains("Login", phone.Screen());         // or phone.Page (the top page or popup), phone.Crashes
// Commands: tap N | type N TEXT | del N | pick N ITEM | back | home | launch (the app's icon)
//     | set location LAT LNG [country=... street=... postalcode=... locality=...] (the place's address, as the
//     geocoder answers it for that position) | photo PATH
//     | grant PERMISSION | deny PERMISSION | sms | notifications | tap-notification N | push key=value ... (a value
//     may hold spaces: push title=Hola body=Nuevo pedido idPedido=5)
//     | wait SECONDS | screen | log
// The phone starts with a GPS fix in Mexico City (set location moves it). The app's calls to the backend go to
// VALLETO_API_URL (see README: the start command starts the backend first).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Firebase.Auth;
using Firebase.Messaging;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using ListView = Xamarin.Forms.ListView;
using Page = Xamarin.Forms.Page;
using Platform = Xamarin.Forms.Platform.Android.Platform;
using Switch = Xamarin.Forms.Switch;
using View = Xamarin.Forms.View;

namespace ValleTo.Device
{
    public sealed class Phone
    {
        static Phone current;

        readonly Assembly app;
        readonly List<(string kind, Element element, object item, int index)> items = new List<(string, Element, object, int)>();
        readonly Dictionary<object, View> itemViews = new Dictionary<object, View>();
        readonly HashSet<VisualElement> watched = new HashSet<VisualElement>();
        int shownToasts, shownIntents, shownCrashes, shownRequests, shownServices, firstCrash;
        VisualElement focused;
        object shownOn;

        /// <summary>How long the app must be quiet before a step counts as done.</summary>
        public static TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(150);

        /// <summary>How long the main thread may stay blocked before the app counts as not responding (ANR).</summary>
        public static TimeSpan Anr { get; set; } = TimeSpan.FromSeconds(20);

        /// <summary>The longest a step waits for the app to settle.</summary>
        public static TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(15);

        Phone(Assembly app) => this.app = app;

        /// <summary>A new empty data folder: starting with it is a fresh install of the app.</summary>
        public static string NewDataFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "valleto-phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Turns the phone on and launches the app from its launcher. The first Start in a process installs the app
        /// with its data in <paramref name="dataFolder"/> (default: VALLETO_DATA_DIR, else ~/.local/share/ValleTo);
        /// a later Start relaunches the app on the same data (its activities are finished and its popups closed; the
        /// process, with the app's static state, stays).
        /// </summary>
        public static Phone Start(string dataFolder = null, Assembly app = null)
        {
            app = app ?? Assembly.Load("ValleTo.Droid");
            var launcher = ActivityThread.FindLauncherActivity(app)
                ?? throw new InvalidOperationException("The app " + app.GetName().Name + " has no [Activity(MainLauncher = true)]");
            if (Looper.MainLooper == null)
            {
                // The app's data folder: its cache (VALLETO_DATA_DIR) and, as on Android, HOME (its files).
                if (dataFolder != null)
                    DeviceStandIn.DataFolder = dataFolder;
                Directory.CreateDirectory(DeviceStandIn.DataFolder);
                DeviceStandIn.LoadPermissions();
                Environment.SetEnvironmentVariable("VALLETO_DATA_DIR", DeviceStandIn.DataFolder);
                Environment.SetEnvironmentVariable("HOME", DeviceStandIn.DataFolder);
                // Personal, the app's files folder on Android, is HOME/Documents on this runtime (when it exists).
                Directory.CreateDirectory(Path.Combine(DeviceStandIn.DataFolder, "Documents"));
                // The phone has a GPS fix from the start: Mexico City (the app's es-MX locale) until `set location`.
                if (DeviceStandIn.Location == null)
                    DeviceStandIn.Location = new Location(19.4326, -99.1332);
                HttpWatch.Start();
                Looper.PrepareMainLooper();
            }
            else
                Looper.MainLooper.Send(() =>
                {
                    ActivityThread.ShownDialog?.Dismiss();
                    // On a relaunch, popups are closed, the shown dialog is dismissed and
                    // activities are finished. The app's static state stays, which is why a saved
                    // session signs in again.
                    foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse())
                        PopupNavigation.Instance.RemovePageAsync(popup);
                    foreach (var activity in ActivityThread.Activities)
                        activity.Finish();
                });
            current = new Phone(app)
            {
                shownToasts = ActivityThread.Toasts.Count,
                shownIntents = ActivityThread.OutsideIntents.Count,
                shownRequests = DeviceStandIn.Requests.Count,
                shownServices = ActivityThread.ServiceEvents.Count,
                shownCrashes = Looper.MainLooper.Crashes.Count,
                firstCrash = Looper.MainLooper.Crashes.Count
            };
            ActivityThread.Launch(launcher);
            current.Settle();
            return current;
        }

        /// <summary>The app's top page, or the top popup when one is open; null when the app shows nothing.</summary>
        public Page Page => Looper.MainLooper.Send(TopPage, Anr);

        /// <summary>What crashed the app since this Start (exceptions that escaped to the main loop), oldest first.</summary>
        public IReadOnlyList<Exception> Crashes => Looper.MainLooper.Crashes.Skip(firstCrash).ToList();

        /// <summary>Runs one command (see the top of this file) and returns what it prints followed by the screen.</summary>
        public string Run(string command)
        {
            string output;
            try
            {
                output = Execute(command.Trim());
            }
            catch (FormatException)
            {
                output = "not a number in: " + command;
            }
            Settle();
            var screen = Screen();
            return string.IsNullOrEmpty(output) ? screen : output + Environment.NewLine + screen;
        }

        void Settle() => Looper.MainLooper.WaitIdle(Quiet, MaxWait, HttpWatch.Busy);

        string Execute(string command)
        {
            var parts = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return "";
            string Rest(int from) => string.Join(" ", parts.Skip(from));
            // key=value pairs; a word without '=' goes on the value before it (body=Nuevo pedido).
            Dictionary<string, string> Pairs(int from)
            {
                var data = new Dictionary<string, string>();
                string last = null;
                foreach (var word in parts.Skip(from))
                {
                    var pair = word.Split(new[] { '=' }, 2);
                    if (pair.Length == 2)
                        data[last = pair[0]] = pair[1];
                    else if (last != null)
                        data[last] += " " + word;
                }
                return data;
            }
            switch (parts[0].ToLowerInvariant())
            {
                case "screen":
                    return "";
                case "tap":
                    return OnItem(parts, Tap);
                case "type":
                    return OnItem(parts, (item) => TypeText(item, command.Split(new[] { ' ' }, 3).ElementAtOrDefault(2) ?? ""));
                case "del":
                    return OnItem(parts, DeleteKey);
                case "pick":
                    return OnItem(parts, (item) => Pick(item, Rest(2)));
                case "back":
                    ActivityThread.BackPressed();
                    return "";
                case "home":
                    ActivityThread.Home();
                    return "";
                case "launch":
                    ActivityThread.Launch(ActivityThread.FindLauncherActivity(app));
                    return "";
                case "set":
                    if (parts.Length >= 4 && parts[1] == "location")
                    {
                        DeviceStandIn.Location = new Location(double.Parse(parts[2], CultureInfo.InvariantCulture), double.Parse(parts[3], CultureInfo.InvariantCulture));
                        var address = Pairs(4);
                        DeviceStandIn.Place = address.Count == 0 ? null : new Placemark
                        {
                            Location = DeviceStandIn.Location, CountryName = address.GetValueOrDefault("country", ""), Thoroughfare = address.GetValueOrDefault("street", ""),
                            PostalCode = address.GetValueOrDefault("postalcode", ""), Locality = address.GetValueOrDefault("locality", "")
                        };
                        return "location: " + parts[2] + ", " + parts[3] + (address.Count == 0 ? "" : " (" + string.Join(", ", address.Select(a => a.Key + ": " + a.Value)) + ")");
                    }
                    return "usage: set location LAT LNG [country=... street=... postalcode=... locality=...]";
                case "photo":
                    DeviceStandIn.NextPhotoPath = parts.Length > 1 ? Rest(1) : null;
                    return "the camera and the gallery return: " + (DeviceStandIn.NextPhotoPath ?? "nothing (cancel)");
                case "grant":
                case "deny":
                    if (parts.Length < 2)
                        return "usage: grant|deny Camera|LocationAlways|LocationWhenInUse|Phone";
                    var status = parts[0] == "grant" ? PermissionStatus.Granted : PermissionStatus.Denied;
                    DeviceStandIn.SetPermissionStatus(parts[1], status);
                    DeviceStandIn.SetPermissionAnswer(parts[1], status);
                    return parts[1] + ": " + status;
                case "sms":
                    var sms = DeviceSms.Received;
                    return sms.Count == 0 ? "no SMS" : string.Join(Environment.NewLine, sms.Select((s, i) => "sms " + (i + 1) + ": " + s));
                case "notifications":
                    return Notifications();
                case "tap-notification":
                    var shown = ActivityThread.NotificationManager.GetActiveNotifications();
                    if (parts.Length < 2 || !int.TryParse(parts[1], out var n) || n < 1 || n > shown.Count)
                        return "no such notification";
                    ActivityThread.TapNotification(shown[n - 1]);
                    return "";
                case "push":
                    FirebaseMessaging.Deliver(app, Pairs(1));
                    return "";
                case "wait":
                    // The wait blocks the calling thread in real time, so timers in the app run at
                    // their normal speed while it sleeps.
                    Thread.Sleep(TimeSpan.FromSeconds(parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 1));
                    return "";
                case "log":
                    return string.Join(Environment.NewLine, ActivityThread.Log);
                default:
                    return "unknown command: " + parts[0];
            }
        }

        string OnItem(string[] parts, Func<(string kind, Element element, object item, int index), string> action)
        {
            if (parts.Length < 2 || !int.TryParse(parts[1], out var n) || n < 1 || n > items.Count)
                return "no item " + parts.ElementAtOrDefault(1) + " on the screen";
            var target = items[n - 1];
            return Looper.MainLooper.Send(() => OnScreen() != shownOn ? "the screen has changed" : action(target), Anr);
        }

        /// <summary>What the numbered items belong to: the dialog shown, else the top page or popup.</summary>
        static object OnScreen() => ActivityThread.ShownDialog is Dialog dialog && dialog.IsShowing ? dialog : (object)TopPage();

        string Tap((string kind, Element element, object item, int index) target)
        {
            if (target.kind == "dialog" && ActivityThread.ShownDialog is AlertDialog alert)
            {
                alert.Click(target.index);
                return "";
            }
            var element = target.element;
            if (element is VisualElement ve && !IsEnabled(ve))
                return "item is disabled";
            switch (element)
            {
                case ListView list when target.kind == "item":
                    var cell = ((ITemplatedItemsView<Cell>)list).TemplatedItems[target.index];
                    list.NotifyRowTapped(target.index, cell);
                    return "";
                case SelectableItemsView collection when target.kind == "item" && collection.SelectionMode != SelectionMode.None:
                    collection.SelectedItem = target.item;
                    return "";
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return "";
                case ImageButton imageButton:
                    ((IButtonController)imageButton).SendClicked();
                    return "";
                case Switch toggle:
                    // The switch flips through its bindable property, with no touch events
                    // reaching its renderer.
                    toggle.IsToggled = !toggle.IsToggled;
                    return "";
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return "";
                case RadioButton radio:
                    radio.IsChecked = true;
                    return "";
                case InputView input:
                    Focus(input);
                    return "";
                case Picker picker:
                    Focus(picker);
                    return "choices: " + string.Join(" | ", PickerItems(picker));
                case DatePicker date when Platform.GetRenderer(date) is DatePickerRenderer renderer:
                    renderer.OnClick();
                    return "";
            }
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                // The first TapGestureRecognizer found up the parent chain fires on one tap,
                // whatever its NumberOfTapsRequired; Xamarin.Forms waits for that many taps.
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(view);
                    return "";
                }
                if (e is SelectableItemsView items && target.item != null && items.SelectionMode != SelectionMode.None)
                {
                    items.SelectedItem = target.item;
                    return "";
                }
            }
            return "nothing happens";
        }

        void Focus(VisualElement element)
        {
            if (focused == element)
                return;
            var old = focused;
            focused = element;
            ((IElementController)old)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>Typing replaces the text key by key; each key goes to the field that has the focus then.</summary>
        string TypeText((string kind, Element element, object item, int index) target, string text)
        {
            if (target.kind == "prompt" && ActivityThread.ShownDialog is PromptDialog prompt)
            {
                prompt.Text = text;
                return "";
            }
            if (!(target.element is InputView field))
                return "item is not a text field";
            Focus(field);
            // Typing always starts from an empty field; a real keyboard inserts at the cursor and
            // keeps the text already there.
            field.Text = "";
            foreach (var key in text)
            {
                if (!(focused is InputView into))
                    break;
                // A key beyond MaxLength is dropped here, and the remaining keys keep going to
                // whichever field has the focus, so a key handler that moves the focus sends the
                // rest of the text to the new field.
                if ((into.Text ?? "").Length < into.MaxLength)
                    into.Text = (into.Text ?? "") + key;
            }
            return "";
        }

        /// <summary>The backspace key on the field: the key event goes to its renderer, then the last character goes.</summary>
        string DeleteKey((string kind, Element element, object item, int index) target)
        {
            if (!(target.element is InputView field))
                return "item is not a text field";
            Focus(field);
            (Platform.GetRenderer(field)?.View)?.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Del));
            if (focused is InputView into && !string.IsNullOrEmpty(into.Text))
                into.Text = into.Text.Substring(0, into.Text.Length - 1);
            return "";
        }

        string Pick((string kind, Element element, object item, int index) target, string choice)
        {
            if (target.kind == "date-dialog" && ActivityThread.ShownDialog is DatePickerDialog shown)
            {
                if (!DateTime.TryParse(choice, CultureInfo.InvariantCulture, DateTimeStyles.None, out var picked))
                    return "usage: pick N yyyy-mm-dd";
                shown.PressOk(picked);
                return "";
            }
            switch (target.element)
            {
                case Picker picker:
                    var names = PickerItems(picker);
                    var index = names.FindIndex(n => string.Equals(n, choice, StringComparison.OrdinalIgnoreCase));
                    if (index < 0 && int.TryParse(choice, out var number) && number >= 1 && number <= names.Count)
                        index = number - 1;
                    if (index < 0)
                        return "no choice \"" + choice + "\"; choices: " + string.Join(" | ", names);
                    picker.SelectedIndex = index;
                    return "";
                case DatePicker date:
                    if (!DateTime.TryParse(choice, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                        return "usage: pick N yyyy-mm-dd";
                    if (Platform.GetRenderer(date) is DatePickerRenderer renderer)
                    {
                        var dialog = ActivityThread.ShownDialog as DatePickerDialog ?? renderer.OnClick();
                        dialog.PressOk(day);
                    }
                    else
                        date.Date = day;
                    return "";
                case TimePicker time:
                    if (!TimeSpan.TryParse(choice, CultureInfo.InvariantCulture, out var at))
                        return "usage: pick N hh:mm";
                    time.Time = at;
                    return "";
                default:
                    return "item is not a picker";
            }
        }

        static List<string> PickerItems(Picker picker)
        {
            if (picker.ItemsSource == null)
                return picker.Items.ToList();
            var names = new List<string>();
            foreach (var item in picker.ItemsSource)
                names.Add(PickerItemName(picker, item));
            return names;
        }

        static string PickerItemName(Picker picker, object item)
        {
            if (picker.ItemDisplayBinding is Binding binding && item != null && !string.IsNullOrEmpty(binding.Path))
                return item.GetType().GetProperty(binding.Path)?.GetValue(item)?.ToString() ?? "";
            return item?.ToString() ?? "";
        }

        static string Notifications()
        {
            var shown = ActivityThread.NotificationManager.GetActiveNotifications();
            var lines = new List<string> { "notifications: " + shown.Count };
            lines.AddRange(shown.Select((n, i) => "  " + (i + 1) + ". " + n));
            lines.Add("channels: " + string.Join(", ", ActivityThread.NotificationManager.NotificationChannels.Select(c => c.Id + " (" + c.Importance + ")")));
            var services = ActivityThread.RunningServices.Where(s => !(s is FirebaseMessagingService)).Select(s => s.GetType().Name).ToList();
            lines.Add("running services: " + (services.Count == 0 ? "none" : string.Join(", ", services)));
            return string.Join(Environment.NewLine, lines);
        }

        static bool IsEnabled(VisualElement element)
        {
            for (Element e = element; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsEnabled)
                    return false;
            return true;
        }

        static Page TopPage()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
                return popup;
            if (ActivityThread.TopActivity == null)
                return null;
            return Visible(Application.Current?.MainPage);
        }

        static Page Visible(Page page)
        {
            if (page == null)
                return null;
            var modal = page.Navigation?.ModalStack?.LastOrDefault();
            if (modal != null && modal != page)
                return Visible(modal);
            switch (page)
            {
                case NavigationPage navigation:
                    return Visible(navigation.CurrentPage);
                case FlyoutPage flyout:
                    return Visible(flyout.IsPresented ? flyout.Flyout : flyout.Detail);
                case TabbedPage tabbed:
                    return Visible(tabbed.CurrentPage);
                case CarouselPage carousel:
                    return Visible(carousel.CurrentPage);
                default:
                    return page;
            }
        }

        /// <summary>The current screen as text: the top page or popup, its title and its numbered elements.</summary>
        public string Screen() => Looper.MainLooper.Send(() =>
        {
            var text = new StringBuilder();
            items.Clear();
            shownOn = OnScreen();
            var page = TopPage();
            if (ActivityThread.TopActivity == null)
                text.AppendLine("(the app is not running)");
            else if (ActivityThread.TopActivity.IsStopped)
                text.AppendLine("(home screen: the app is in the background)");
            else if (ActivityThread.ShownDialog is Dialog dialog && dialog.IsShowing)
                ShowDialog(dialog, page, text);
            else if (page == null)
                text.AppendLine("(blank screen)");
            else
            {
                var under = Visible(Application.Current?.MainPage);
                var popup = page != under;
                text.AppendLine("=== " + (popup ? "popup " : "") + page.GetType().Name
                    + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title)
                    + (popup && under != null ? "   (over " + under.GetType().Name + ")" : "") + " ===");
                if (page is ContentPage content && content.Content != null)
                    Walk(content.Content, text, 0);
                else
                    foreach (var child in page.LogicalChildren.OfType<View>())
                        Walk(child, text, 0);
            }
            var toasts = ActivityThread.Toasts;
            foreach (var toast in toasts.Skip(shownToasts))
                text.AppendLine("[toast] " + toast);
            shownToasts = toasts.Count;
            var intents = ActivityThread.OutsideIntents;
            foreach (var intent in intents.Skip(shownIntents))
                text.AppendLine("[system] the app opened " + intent);
            shownIntents = intents.Count;
            var requests = DeviceStandIn.Requests;
            foreach (var request in requests.Skip(shownRequests))
                text.AppendLine("[system] the app handed out " + request);
            shownRequests = requests.Count;
            var services = ActivityThread.ServiceEvents;
            foreach (var service in services.Skip(shownServices))
                text.AppendLine("[system] service " + service);
            shownServices = services.Count;
            var crashes = Looper.MainLooper.Crashes;
            foreach (var crash in crashes.Skip(shownCrashes))
                text.AppendLine("[crash] " + crash.GetType().Name + ": " + crash.Message + Environment.NewLine
                    + string.Join(Environment.NewLine, (crash.StackTrace ?? "").Split('\n').Take(4)));
            shownCrashes = crashes.Count;
            var notifications = ActivityThread.NotificationManager.GetActiveNotifications().Count;
            if (notifications > 0)
                text.AppendLine("[status bar] " + notifications + " notification(s)");
            return text.ToString().TrimEnd();
        }, Anr);

        /// <summary>A dialog is modal: it alone is on the screen, over the page.</summary>
        void ShowDialog(Dialog dialog, Page under, StringBuilder text)
        {
            text.AppendLine("=== dialog: " + Show(dialog.Title) + (under == null ? "" : "   (over " + under.GetType().Name + ")") + " ===");
            switch (dialog)
            {
                case AlertDialog alert:
                    if (!string.IsNullOrEmpty(alert.Message))
                        text.AppendLine(Show(alert.Message));
                    if (alert is PromptDialog prompt)
                    {
                        items.Add(("prompt", null, null, -1));
                        text.AppendLine(items.Count + ". entry: [" + Show(prompt.Placeholder) + "] \"" + Show(prompt.Text) + "\"");
                    }
                    for (var i = 0; i < alert.Buttons.Count; i++)
                    {
                        items.Add(("dialog", null, null, i));
                        text.AppendLine(items.Count + ". button: " + Show(alert.Buttons[i]));
                    }
                    break;
                case DatePickerDialog date:
                    items.Add(("date-dialog", null, null, -1));
                    text.AppendLine(items.Count + ". date: " + new DateTime(date.Year, date.MonthOfYear + 1, date.DayOfMonth).ToString("yyyy-MM-dd") + "   (pick " + items.Count + " yyyy-mm-dd)");
                    break;
            }
        }

        void Walk(Element element, StringBuilder text, int depth)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                    return;
                Watch(visual);
                if (Platform.GetRenderer(visual) == null && ActivityThread.TopActivity != null)
                    Platform.CreateRendererWithContext(visual, ActivityThread.TopActivity);
            }
            var line = Describe(element);
            if (line != null)
                Add(text, depth, line, element, null, -1);
            switch (element)
            {
                case ListView list:
                    WalkList(list, text, depth + 1);
                    return;
                case ItemsView itemsView:
                    WalkItems(itemsView, text, depth + 1);
                    return;
                case Picker _:
                case Entry _:
                case Editor _:
                case Label _:
                case Button _:
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, text, line == null ? depth : depth + 1);
        }

        void Add(StringBuilder text, int depth, string line, Element element, object item, int index)
        {
            items.Add((item != null || index >= 0 ? "item" : "element", element, item, index));
            text.Append(new string(' ', depth * 2)).Append(items.Count).Append(". ").AppendLine(line);
        }

        void WalkList(ListView list, StringBuilder text, int depth)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                // A grouped list shows only its group count and gives no numbered rows, so its
                // rows cannot be tapped from here, unlike on a phone.
                text.AppendLine(new string(' ', depth * 2) + "(grouped list: " + templated.Count + " groups)");
                return;
            }
            for (var i = 0; i < templated.Count; i++)
            {
                var cell = templated[i];
                switch (cell)
                {
                    case TextCell textCell:
                        Add(text, depth, "item: " + textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " / " + textCell.Detail), list, cell.BindingContext, i);
                        break;
                    case ViewCell viewCell when viewCell.View != null:
                        Add(text, depth, "item:", list, cell.BindingContext, i);
                        Walk(viewCell.View, text, depth + 1);
                        break;
                    default:
                        Add(text, depth, "item: " + cell.BindingContext, list, cell.BindingContext, i);
                        break;
                }
            }
        }

        void WalkItems(ItemsView itemsView, StringBuilder text, int depth)
        {
            if (itemsView.ItemsSource == null)
                return;
            var index = 0;
            var any = false;
            foreach (var item in itemsView.ItemsSource)
            {
                any = true;
                var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                if (template == null)
                {
                    Add(text, depth, "item: " + item, itemsView, item, index++);
                    continue;
                }
                if (!itemViews.TryGetValue(item, out var view) || view.Parent != itemsView)
                {
                    view = template.CreateContent() as View;
                    if (view == null)
                        continue;
                    view.BindingContext = item;
                    view.Parent = itemsView;
                    itemViews[item] = view;
                }
                Add(text, depth, "item:", itemsView, item, index++);
                Walk(view, text, depth + 1);
            }
            // Only a string EmptyView is drawn; an EmptyView that is a view shows nothing here.
            if (!any && itemsView.EmptyView is string empty)
                text.AppendLine(new string(' ', depth * 2) + "(" + empty + ")");
        }

        /// <summary>Keyboard focus as the platform gives it: Focus() and Unfocus() from the app move it.</summary>
        void Watch(VisualElement element)
        {
            if (!watched.Add(element))
                return;
            element.FocusChangeRequested += (sender, e) =>
            {
                if (e.Focus)
                    Focus(element);
                else if (focused == element)
                {
                    focused = null;
                    ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                }
                e.Result = true;
            };
        }

        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    return string.IsNullOrEmpty(text) ? null : "label: " + Show(text) + Tappable(label);
                case Entry entry:
                    return "entry" + (entry.IsPassword ? " (password)" : "") + ": [" + Show(entry.Placeholder) + "] \"" + Show(entry.Text) + "\"" + Disabled(entry);
                case Editor editor:
                    return "editor: [" + Show(editor.Placeholder) + "] \"" + Show(editor.Text) + "\"" + Disabled(editor);
                case SearchBar search:
                    return "search: [" + Show(search.Placeholder) + "] \"" + Show(search.Text) + "\"";
                case Button button:
                    return "button: " + Show(button.Text) + (button.ImageSource != null ? " (" + Source(button.ImageSource) + ")" : "") + Disabled(button);
                case ImageButton imageButton:
                    return "image button: " + Source(imageButton.Source) + Disabled(imageButton);
                case Picker picker:
                    return "picker: " + Show(picker.Title) + " = " + (picker.SelectedIndex >= 0 ? "\"" + PickerItems(picker).ElementAtOrDefault(picker.SelectedIndex) + "\"" : "(none)") + Disabled(picker);
                case DatePicker date:
                    return "date picker: " + date.Date.ToString("yyyy-MM-dd") + Disabled(date);
                case TimePicker time:
                    return "time picker: " + time.Time.ToString(@"hh\:mm") + Disabled(time);
                case Switch toggle:
                    return "switch: " + (toggle.IsToggled ? "on" : "off") + Disabled(toggle);
                case CheckBox check:
                    return "check box: " + (check.IsChecked ? "[x]" : "[ ]") + Disabled(check);
                case RadioButton radio:
                    return "radio button: " + (radio.IsChecked ? "(x)" : "( )") + (radio.Content is string content ? " " + Show(content) : "") + Disabled(radio);
                case Image image:
                    return image.Source == null ? null : "image: " + Source(image.Source) + Tappable(image);
                case WebView web:
                    return "web view: " + ((Platform.GetRenderer(web) as WebViewRenderer)?.Control?.Url ?? (web.Source as UrlWebViewSource)?.Url);
                // Only box views at most 10 wide and 10 high (and wider than 0) appear on the
                // screen text; larger ones are left out.
                case BoxView dot when dot.WidthRequest > 0 && dot.WidthRequest <= 10 && dot.HeightRequest <= 10:
                    return "dot: " + dot.Color.ToHex();
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "(busy)" : null;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    return "tappable " + view.GetType().Name + ":";
                default:
                    return null;
            }
        }

        static string Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tappable)" : "";

        static string Disabled(VisualElement element) => IsEnabled(element) ? "" : " (disabled)";

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case FontImageSource font:
                    return "glyph " + Show(font.Glyph);
                case StreamImageSource _:
                    return "(picture)";
                default:
                    return source?.ToString();
            }
        }

        /// <summary>Text on one line; icon-font glyphs (private use area) as \uXXXX.</summary>
        static string Show(string text)
        {
            if (text == null)
                return "";
            var shown = new StringBuilder();
            foreach (var c in text)
            {
                if (c >= '\uE000' && c <= '\uF8FF')
                    shown.Append("\\u").Append(((int)c).ToString("X4"));
                else if (c == '\n' || c == '\r')
                    shown.Append(' ');
                else
                    shown.Append(c);
            }
            return shown.ToString();
        }

        /// <summary>HTTP requests under way (the app waiting for the backend counts as busy for up to 5 s each).</summary>
        static class HttpWatch
        {
            static readonly Dictionary<object, DateTime> running = new Dictionary<object, DateTime>();
            static bool started;

            public static void Start()
            {
                if (started)
                    return;
                started = true;
                DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
                {
                    if (listener.Name == "HttpHandlerDiagnosticListener")
                        listener.Subscribe(new Observer<KeyValuePair<string, object>>(OnEvent), (name, _, __) => name.StartsWith("System.Net.Http.HttpRequestOut"));
                }));
            }

            static void OnEvent(KeyValuePair<string, object> e)
            {
                var request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value);
                if (request == null)
                    return;
                lock (running)
                {
                    if (e.Key.EndsWith(".Start"))
                        running[request] = DateTime.UtcNow;
                    else if (e.Key.EndsWith(".Stop"))
                        running.Remove(request);
                }
            }

            public static bool Busy()
            {
                lock (running)
                    return running.Values.Any(t => DateTime.UtcNow - t < TimeSpan.FromSeconds(5));
            }

            sealed class Observer<T> : IObserver<T>
            {
                readonly Action<T> next;

                public Observer(Action<T> next) => this.next = next;

                public void OnCompleted()
                {
                }

                public void OnError(Exception error)
                {
                }

                public void OnNext(T value) => next(value);
            }
        }
    }
}
