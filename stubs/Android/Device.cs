// The device's part of the Android stand-in, not a real phone: one activity stack, one UI thread, the
// app's XML resources read by the names in its Resource class, the screen shown as text, typed taps.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android
{
    public static class Device
    {
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly UiThread Ui = new UiThread();
        private static Type _resource;
        private static Dictionary<string, string> _strings;
        internal static Dialog Dialog;
        internal static View Focus;

        /// <summary>Starts the app's launcher activity and returns the screen.</summary>
        public static string Launch(Assembly app)
        {
            _resource = app.GetType(app.GetCustomAttribute<ResourceDesignerAttribute>().FullName);
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Run(() => Start(new Intent(null, launcher), -1));
        }

        /// <summary>Runs one command until the app is idle and returns the screen.</summary>
        public static string Run(string line)
        {
            var words = line.Trim().Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : string.Empty;
            return Run(() => Command(Stack.LastOrDefault() ?? throw new InvalidOperationException("no activity runs"), words[0], rest));
        }

        private static string Run(Action action)
        {
            try
            {
                Ui.Run(action);
            }
            catch (Exception e)
            {
                Log.Warn("Device", e.Message);
            }
            return Screen();
        }

        private static void Command(Activity top, string word, string rest)
        {
            if (Dialog != null && word != Dialog.Command && word != "back")
                throw new InvalidOperationException("a dialog is open: " + Dialog.Command + " or back");
            switch (word)
            {
                case "tap":
                    (top.Content.FindViewById<View>(Id("Id", rest)) ?? throw new InvalidOperationException("no view " + rest)).PerformClick();
                    break;
                case "item":
                case "hold":
                    var list = top.Content.Children.OfType<ListView>().First();
                    var position = Numbers(rest, 1)[0];
                    if (position < 0 || position >= list.Adapter.Count)
                        throw new InvalidOperationException("no item " + position);
                    list.PerformItemClick(position, word == "hold");
                    break;
                case "type":
                    ((Focus as SearchView) ?? throw new InvalidOperationException("no search view has focus")).SetQuery(rest);
                    break;
                case "search":
                    top.OnNewIntent(new Intent { Action = Intent.ActionSearch }.PutExtra(SearchManager.Query, rest));
                    break;
                case "up":
                    if ((top as AppCompatActivity)?.SupportActionBar?.HomeAsUp != true)
                        throw new InvalidOperationException("no up button");
                    top.OnOptionsItemSelected(new MenuItem { ItemId = Resource.Id.Home });
                    break;
                case "back":
                    if (Dialog != null)
                        Dialog = null;
                    else
                        top.OnBackPressed();
                    break;
                case "pick":
                case "date":
                case "time":
                    var dialog = Dialog ?? throw new InvalidOperationException("no dialog is open");
                    dialog.Answer(Numbers(rest, word == "date" ? 3 : word == "time" ? 2 : 1));
                    if (Dialog == dialog)
                        Dialog = null;
                    break;
                default:
                    throw new InvalidOperationException("commands: tap ID, item N, hold N, type TEXT, search TEXT, pick N, date Y M D, time H M, up, back");
            }
        }

        private static int[] Numbers(string text, int count)
        {
            var numbers = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            return numbers.Length == count ? numbers : throw new InvalidOperationException($"{count} number(s) wanted");
        }

        internal static void Start(Intent intent, int requestCode)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Type);
            activity.Intent = intent;
            activity.RequestCode = requestCode;
            Stack.Add(activity);
            Focus = null;
            activity.OnCreate(null);
            // OnCreate and then the options menu run straight after creation, with no OnStart or
            // OnResume, whereas Android builds the menu later, once the activity is shown.
            if (activity is AppCompatActivity compat && compat.SupportActionBar != null)
                activity.OnCreateOptionsMenu(compat.SupportActionBar.Toolbar.Menu);
        }

        internal static void Finish(Activity activity)
        {
            if (!Stack.Remove(activity))
                return;
            Focus = null;
            Dialog = null;
            if (activity.RequestCode >= 0 && Stack.Count > 0)
                Stack.Last().OnActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
        }

        private static string Screen()
        {
            var top = Stack.LastOrDefault();
            if (top == null)
                return "(no activity)";
            var text = new StringBuilder("== " + top.GetType().GetCustomAttribute<ActivityAttribute>()?.Label + "\n");
            Show(top.Content, text);
            if (Dialog != null)
            {
                text.AppendLine("[" + Dialog.Title + "]");
                for (var i = 0; i < (Dialog.Items?.Length ?? 0); i++)
                    text.AppendLine($"  pick {i}: {Dialog.Items[i]}");
            }
            return text.ToString();
        }

        private static void Show(View view, StringBuilder text)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            if (view is TextView textView)
                text.AppendLine(Name(view.Id) + ": " + textView.Text);
            if (view is ListView list)
                for (var i = 0; i < (list.Adapter?.Count ?? 0); i++)
                    text.AppendLine($"  {i}: {string.Join(" | ", Texts(list.Adapter.GetView(i, null, list)))}");
            foreach (var child in view.Children)
                Show(child, text);
        }

        private static IEnumerable<string> Texts(View view) => view.Visibility != ViewStates.Visible ? Enumerable.Empty<string>()
            : view.Children.SelectMany(Texts).Prepend((view as TextView)?.Text).Where(t => !string.IsNullOrEmpty(t));

        private static FieldInfo Field(int id) =>
            _resource.GetNestedTypes().SelectMany(t => t.GetFields()).FirstOrDefault(f => f.GetValue(null) is int value && value == id);

        internal static string Name(int id) => Field(id)?.Name;

        internal static string File(int id)
        {
            var field = Field(id);
            var folder = field.DeclaringType.Name.ToLowerInvariant();
            return Path.Combine(AppContext.BaseDirectory, "Resources", folder, field.Name + (folder == "layout" ? ".axml" : ".xml"));
        }

        internal static XElement Xml(int id) => XElement.Load(File(id));

        internal static Dictionary<string, string> Strings() => _strings ??= XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "Strings.xml"))
            .Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);

        internal static string Attribute(XElement element, string name) => element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        internal static int Id(XElement element, string name) => Attribute(element, name) is string value ? Id("Id", value.Split('/').Last()) : 0;

        private static int Id(string kind, string name) =>
            (int?)_resource.GetNestedType(kind).GetField(name)?.GetValue(null) ?? throw new InvalidOperationException($"no {kind} {name}");

        /// <summary>
        /// A name that matches no view class of this stub gives a plain ViewGroup, whereas
        /// Android's inflater throws for an unknown view class.
        /// </summary>
        internal static View Create(string name) => (View)Activator.CreateInstance(typeof(View).Assembly.GetTypes()
            .FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase) || t.FullName == "Android.Widget." + name) ?? typeof(ViewGroup));

        internal static View Inflate(XElement element)
        {
            var view = Create(element.Name.LocalName);
            view.Id = Id(element, "id");
            if (view is TextView textView && Attribute(element, "text") is string text)
                textView.Text = text.StartsWith("@string/") ? Strings()[text.Substring(8)] : text;
            view.Children.AddRange(element.Elements().Select(Inflate));
            return view;
        }

        private class UiThread : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
            private int _operations;

            public override void Post(SendOrPostCallback d, object state) => _work.Add(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref _operations);
            public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

            public void Run(Action action)
            {
                SetSynchronizationContext(this);
                action();
                while (_work.TryTake(out var work, Volatile.Read(ref _operations) > 0 ? Timeout.Infinite : 0))
                    work();
            }
        }
    }
}
