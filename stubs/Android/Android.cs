// Stands in for the Xamarin.Android API that the app calls (Mono.Android and the v7 support library):
// plain classes with the called members only, run by the text device in Device.cs. Not the real thing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Warn(string tag, string msg)
        {
            // Writes the tag and message to standard output and returns 0, whereas Android's
            // Log.Warn writes to the system log and returns the number of bytes written.
            Console.WriteLine(tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) => FullName = fullName;
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this View view) where T : View => (T)view;
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string SearchService = "search";
        public Res.Resources Resources { get; } = new Res.Resources();
        /// <summary>
        /// Only the search service is known in this stub, so any other name gives null, whereas
        /// Android returns the system service of that name.
        /// </summary>
        public object GetSystemService(string name) => name == SearchService ? new SearchManager() : null;
    }

    public class ComponentName
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public int Which { get; set; }
    }

    public class Intent
    {
        public const string ActionSearch = "android.intent.action.SEARCH";
        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
        internal Type Type;

        public Intent()
        {
        }

        public Intent(Context context, Type type) => Type = type;

        public string Action { get; set; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public string GetStringExtra(string name) => Get<string>(name, null);
        public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);

        private Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        private T Get<T>(string name, T defaultValue) => _extras.TryGetValue(name, out var value) && value is T t ? t : defaultValue;
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public string GetString(int id) => Device.Strings()[Device.Name(id)];
        public XmlReader GetXml(int id) => XmlReader.Create(Device.File(id));
    }
}

namespace Android.App
{
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Type ParentActivity { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public enum DefaultKey
    {
        Search = 3
    }

    public class SearchableInfo
    {
    }

    public class SearchManager
    {
        public const string Query = "query";
        /// <summary>
        /// Always gives a new empty info, whereas Android gives null for an activity that is not
        /// declared searchable.
        /// </summary>
        public SearchableInfo GetSearchableInfo(ComponentName componentName) => new SearchableInfo();
    }

    public class Activity : Context
    {
        internal View Content;
        internal int RequestCode;
        internal Result ResultCode;
        internal Intent ResultData;

        public Intent Intent { get; set; }
        public ComponentName ComponentName { get; } = new ComponentName();
        public MenuInflater MenuInflater { get; } = new MenuInflater();
        public LayoutInflater LayoutInflater { get; } = new LayoutInflater();

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// Returns false by default here, whereas Android's Activity returns true so that the menu
        /// is shown.
        /// </summary>
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnSearchRequested() => true;
        public virtual void OnBackPressed() => Finish();
        public void SetContentView(int layoutResId) => Content = LayoutInflater.Inflate(layoutResId, null);
        public T FindViewById<T>(int id) where T : View => Content.FindViewById<T>(id);

        /// <summary>
        /// Ignored here, whereas Android uses the mode to decide what unhandled key presses do.
        /// </summary>
        public void SetDefaultKeyMode(DefaultKey mode)
        {
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// The new activity is created and its OnCreate runs before this call returns, whereas
        /// Android starts it later, after the caller's code has finished.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Device.Start(intent, requestCode);
        /// <summary>
        /// Removes the activity and hands its result to the one below at once, within this call,
        /// whereas Android does both later.
        /// </summary>
        public void Finish() => Device.Finish(this);
    }

    public class Dialog
    {
        internal string Title;
        internal string[] Items;
        internal string Command;
        internal Action<int[]> Answer;

        public void Show() => Device.Dialog = this;
    }

    public class AlertDialog : Dialog
    {
        public class Builder
        {
            private readonly AlertDialog _dialog = new AlertDialog { Command = "pick" };

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items;
                _dialog.Answer = a => handler(_dialog, new DialogClickEventArgs { Which = a[0] });
                return this;
            }

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }

    public class DatePickerDialog : Dialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
        {
            Title = $"date {year} {monthOfYear + 1} {dayOfMonth}";
            Command = "date";
            Answer = a => callBack(this, new DateSetEventArgs { Date = new DateTime(a[0], a[1], a[2]) });
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateTime Date { get; set; }
        }
    }

    public class TimePickerDialog : Dialog
    {
        /// <summary>
        /// is24HourView is ignored here, whereas Android uses it to choose a 12- or 24-hour clock.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView)
        {
            Title = $"time {hourOfDay} {minute}";
            Command = "time";
            Answer = a =>
            {
                var time = new TimeOnly(a[0], a[1]);
                callBack(this, new TimeSetEventArgs { HourOfDay = time.Hour, Minute = time.Minute });
            };
        }

        public class TimeSetEventArgs : EventArgs
        {
            public int HourOfDay { get; set; }
            public int Minute { get; set; }
        }
    }
}

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Gone = 8
    }

    public class View
    {
        internal readonly List<View> Children = new List<View>();
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Focusable { get; set; }
        public event EventHandler Click;

        public T FindViewById<T>(int id) where T : View => Id == id ? this as T : Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);

        /// <summary>
        /// Always returns true and takes focus even when Focusable is false, whereas Android
        /// returns false for a view that cannot take focus.
        /// </summary>
        public bool RequestFocus()
        {
            Device.Focus = this;
            return true;
        }

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ViewGroup : View
    {
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        View ActionView { get; }
        bool ExpandActionView();
    }

    internal class Menu : List<MenuItem>, IMenu
    {
        public IMenuItem FindItem(int id) => Find(i => i.ItemId == id);
    }

    internal class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }
        public View ActionView { get; set; }
        public bool ExpandActionView() => true;
    }

    public class MenuInflater
    {
        public void Inflate(int menuRes, IMenu menu) => ((Menu)menu).AddRange(Device.Xml(menuRes).Elements("item").Select(e =>
            new MenuItem { ItemId = Device.Id(e, "id"), ActionView = Device.Create(Device.Attribute(e, "actionViewClass")) }));
    }

    public class LayoutInflater
    {
        public View Inflate(int resource, ViewGroup root) => Device.Inflate(Device.Xml(resource));
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public string Text { get; set; }
    }

    public class Button : TextView
    {
    }

    public abstract class BaseAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>
        /// Empty here, whereas Android tells the attached views to redraw; the device reads the
        /// adapter again whenever it prints the screen.
        /// </summary>
        public void NotifyDataSetChanged()
        {
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class AdapterView : ViewGroup
    {
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        internal void PerformItemClick(int position, bool longClick)
        {
            if (longClick)
                ItemLongClick?.Invoke(this, new ItemLongClickEventArgs { Position = position });
            else
                ItemClick?.Invoke(this, new ItemClickEventArgs { Position = position });
        }

        public class ItemClickEventArgs : EventArgs
        {
            public int Position { get; set; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public int Position { get; set; }
        }
    }

    public class ListView : AdapterView
    {
        public BaseAdapter Adapter { get; set; }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar
    {
        internal Widget.Toolbar Toolbar;
        internal bool HomeAsUp;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Widget.Toolbar toolbar) => SupportActionBar = new ActionBar { Toolbar = toolbar };
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public IMenu Menu { get; } = new Menu();
    }

    public class SearchView : View
    {
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public string QueryHint { get; set; }

        public void SetSearchableInfo(SearchableInfo searchable)
        {
        }

        public void SetIconifiedByDefault(bool iconified)
        {
        }

        internal void SetQuery(string query)
        {
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs { NewText = query });
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public string NewText { get; set; }
        }
    }
}
