/*
 * Shows countries and standard time zones read from two XML resources, filtered by a search query,
 * and hands the user's choice back to the calling activity as a result intent. Each change of the
 * search text reloads the list in the background through SetListView. Tapping a standard-time row
 * returns its name and UTC date straight away. Tapping a country row looks up that country's zone
 * ids in NodaTime's TZDB locations and shows a dialog to pick one. Both paths echo the caller's
 * "REQUEST" extra back as "REQUESTED_CODE".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using NodaTime.TimeZones;
using Debug = System.Diagnostics.Debug;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace TimeZoneConverter
{
    [Activity(Label = "Select Time Zone", ParentActivity = typeof(MainActivity))]
    public class SelectTimeZoneActivity : AppCompatActivity
    {
        public const int RequestFromZone = 0x65;
        public const int RequestToZone = 0x66;
        public const int RequestSetFromZone = 0xC9;
        private Toolbar _toolbar;
        private ListView _listView;
        /// <summary>
        /// Backs the current adapter. The click handler indexes into it, so it must always be the
        /// same list the adapter shows.
        /// </summary>
        private List<SelectItem> _countryList = new List<SelectItem>();
        /// <summary>
        /// Holds the most recent query. SetListView compares against it to drop results that arrive
        /// after a newer query has started.
        /// </summary>
        private string _query;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SelectTimezoneLayout);
            
            _toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            SetSupportActionBar(_toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _listView = FindViewById<ListView>(Resource.Id.Lsv);
            _listView.ItemClick += ListViewOnItemClick;

            // Typing while no widget has focus starts a search, which comes back through
            // OnNewIntent.
            SetDefaultKeyMode(DefaultKey.Search);
            // An empty query matches every entry, so the screen opens with the full list.
            SetListView(string.Empty);
        }

        /// <summary>
        /// Intent is not replaced here, so later reads of the "REQUEST" extra still see the intent
        /// that launched the activity.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            HandleIntent(intent);
        }

        /// <summary>
        /// Only search intents are handled; any other action is ignored.
        /// </summary>
        private void HandleIntent(Intent intent)
        {
            // get the search query and display the results
            if (Intent.ActionSearch.Equals(intent.Action))
            {
                var query = intent.GetStringExtra(SearchManager.Query);
                DoMySearch(query);
                // call onSearchRequested() so we do not need to write own code to re-open search dialog
                OnSearchRequested();
            }
        }

        private void DoMySearch(string query)
        {
            SetListView(query);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.SelectCountryMenu, menu);

            // The item is found through the toolbar's menu, because the toolbar hosts the action
            // bar set up in OnCreate.
            var searchMenuItem = _toolbar.Menu.FindItem(Resource.Id.Search);
            // Expanding the item at once means the search field is already open when the screen
            // appears.
            searchMenuItem.ExpandActionView();

            var searchView = searchMenuItem.ActionView.JavaCast<SearchView>();

            var searchManager =
                GetSystemService(SearchService) as SearchManager;

            // If the search service is unavailable, the searchable configuration is skipped, but
            // filtering on text changes still works.
            if (null != searchManager)
            {
                searchView.SetSearchableInfo(searchManager.GetSearchableInfo(ComponentName));
            }

            // Every keystroke starts a reload. Outdated results are thrown away by the query guard
            // in SetListView.
            searchView.QueryTextChange += (sender, args) =>
            {
                SetListView(args.NewText);
            };

            // Set default options
            searchView.SetIconifiedByDefault(false);
            searchView.QueryHint = Resources.GetString(Resource.String.InputSearchQuery);
            searchView.Focusable = true;
            searchView.RequestFocus();

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The Up arrow finishes without calling SetResult, so the caller receives a cancelled
            // result.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Builds the list in a fixed order: all matching countries first, then all matching
        /// standard times. Country items get KeyName and ListName but no UtcDate. Standard-time
        /// items get ListName and UtcDate, and the click handler relies on this difference.
        /// Matching is a case-insensitive substring test on ListName, so the query "JAP" keeps an
        /// entry listed as "Japan".
        /// </summary>
        private List<SelectItem> GetCountryList(string query)
        {
            var countryList = new List<SelectItem>();
            // Countries acquisition
            using (var xmlReader = Resources.GetXml(Resource.Xml.CountrycodeXml))
            {
                xmlReader.MoveToContent();
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (xmlReader.Name.Equals("country"))
                            {
                                var selectItem = new SelectItem();
                                // Attributes are read by position: the first must be keyName and
                                // the next countryName. If the names don't match, the field stays
                                // unset.
                                if (xmlReader.MoveToFirstAttribute() && xmlReader.Name.Equals("keyName"))
                                {
                                    selectItem.KeyName = xmlReader.Value;
                                }
                                xmlReader.MoveToNextAttribute();
                                if (xmlReader.Name.Equals("countryName"))
                                {
                                    selectItem.ListName = xmlReader.Value;
                                }
                                if (string.IsNullOrEmpty(query) || selectItem.ListName.ToLower().Contains(query.ToLower()))
                                {
                                    countryList.Add(selectItem);
                                }
                            }
                            break;
                    }
                }
            }

            // Timezone acquisition
            using (var xmlReader = Resources.GetXml(Resource.Xml.StandardTimeZones))
            {
                xmlReader.MoveToContent();
                while (xmlReader.Read())
                {
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (xmlReader.Name.Equals("standardTime"))
                            {
                                var selectItem = new SelectItem();
                                // The same positional rule applies here: standardName comes first
                                // and utcDate second.
                                if (xmlReader.MoveToFirstAttribute() && xmlReader.Name.Equals("standardName"))
                                {
                                    selectItem.ListName = xmlReader.Value;
                                }
                                xmlReader.MoveToNextAttribute();
                                if (xmlReader.Name.Equals("utcDate"))
                                {
                                    selectItem.UtcDate = xmlReader.Value;
                                }
                                if (string.IsNullOrEmpty(query) || selectItem.ListName.ToLower().Contains(query.ToLower()))
                                {
                                    countryList.Add(selectItem);
                                }
                            }
                            break;
                    }
                }
            }

            return countryList;
        }

        /// <summary>
        /// The list is cleared before loading so stale rows vanish. The XML is read off the UI
        /// thread, and the adapter is swapped after the await unless a newer query has started.
        /// </summary>
        private async void SetListView(string query)
        {
            _query = query;
            _countryList = new List<SelectItem>();
            _listView.Adapter = new SelectCountryAdapter(this, _countryList);
            // The XML parsing runs on a worker thread. GetCountryList touches only resources and
            // local lists, never the views.
            var result = await Task.Run(() => GetCountryList(query));
            // Suppose "ja" is typed and then "jap". When the "ja" task finishes, _query is already
            // "jap", so its result is discarded and the adapter for "jap" stays in place.
            if (_query != query) return;
            _countryList = result;
            _listView.Adapter = new SelectCountryAdapter(this, _countryList);
        }

        private void ListViewOnItemClick(object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            // The position matches _countryList because the list and the adapter are always
            // replaced together.
            var selectItem = _countryList[itemClickEventArgs.Position];

            // If the UTC time is empty, it is the name of the country. Therefore, the corresponding standard time is 
            // retrieved and the dialog is displayed.
            if (string.IsNullOrEmpty(selectItem.UtcDate))
            {
                // The keyName attribute, not the displayed name, is what gets matched against the
                // Iso31662 entries.
                var keyName = selectItem.KeyName;
                var countryName = selectItem.ListName;
                var timeZoneArray =  GetZoneIdByCountryName(keyName);
                GetSelectTimeZoneDialog(timeZoneArray, countryName).Show();
                return;
            }

            var resultIntent = new Intent();
            // IS_STANDARD_TIME marks this result as a standard time carrying a UTC date, unlike
            // the dialog's zone-id result.
            resultIntent.PutExtra("IS_STANDARD_TIME", true);
            resultIntent.PutExtra("SELECTED_NAME", selectItem.ListName);
            resultIntent.PutExtra("UTC_DATE", selectItem.UtcDate);

            // The caller's request code is passed back so it can tell which request this result
            // answers; it defaults to 0 when the extra is absent.
            var requestCode = Intent.GetIntExtra("REQUEST", 0);

            resultIntent.PutExtra("REQUESTED_CODE", requestCode);
            SetResult(Result.Ok, resultIntent);
            Finish();
        }


        /// <summary>
        /// Get the time zone name from the country name
        /// </summary>
        /// <param name="countryName">Country name</param>
        /// <returns>time zone array</returns>
        private static string[] GetZoneIdByCountryName(string countryName)
        {
            // Each Iso31662.Infos entry is split on tabs: the second field is compared with the
            // given name, and the first field is taken as the country code. A null name matches
            // nothing.
            var code = string.Empty;

            //Specifying the country name to the country code
            foreach (var zoneInfo in Iso31662.Infos)
            {
                var res = zoneInfo.Split('\t');
                // The loop never breaks, so if several entries match, the last one sets the code.
                if (null != countryName && countryName.Equals(res[1]))
                    code = res[0];
            }

            // The zone ids come back in the order of NodaTime's TZDB location list, filtered to
            // those whose country code equals the one found.
            return TzdbDateTimeZoneSource.Default.ZoneLocations.Where(x => x.CountryCode == code).Select(x => x.ZoneId).ToArray();
        }

        /// <summary>
        /// Generate a dialog that shows a country's time zone
        /// </summary>
        /// <param name="zoneIdArray">Time zone array</param>
        /// <param name="localeName">Country name that corresponds to a time zone</param>
        /// <returns>Dialog</returns>
        private Android.App.AlertDialog.Builder GetSelectTimeZoneDialog(string[] zoneIdArray, string localeName)
        {
            // The dialog lists the raw zone ids. Picking one returns the zone id, the request code
            // and the country name, and closes the activity. The caller must call Show on the
            // returned builder.
            var builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle(Resources.GetString(Resource.String.yourTimeZone));

            builder.SetItems(zoneIdArray, (o, args) =>
            {
                // args.Which is the index of the tapped row, which lines up with zoneIdArray
                // because that array supplied the items.
                var zoneId = zoneIdArray[args.Which];
                var resultIntent = new Intent();
                resultIntent.PutExtra("SELECTED_TIME_ZONE", zoneId);

                var requestCode = Intent.GetIntExtra("REQUEST", 0);

                resultIntent.PutExtra("REQUESTED_CODE", requestCode);
                resultIntent.PutExtra("LOCALE_NAME", localeName);
                SetResult(Result.Ok, resultIntent);
                Finish();
            });

            return builder;
        }
    }
}
