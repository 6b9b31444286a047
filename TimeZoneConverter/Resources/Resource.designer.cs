[assembly: Android.Runtime.ResourceDesignerAttribute("TimeZoneConverter.Resource", IsApplication=true)]

namespace TimeZoneConverter
{
	public partial class Resource
	{
		public partial class Id
		{
			public const int AddButton = 2131230720;
			public const int date = 2131230721;
			public const int FromDate = 2131230722;
			public const int FromTime = 2131230723;
			public const int FromZone = 2131230724;
			public const int isDayLight = 2131230725;
			public const int localName = 2131230726;
			public const int Lsv = 2131230727;
			public const int Search = 2131230728;
			public const int time = 2131230729;
			public const int timeZone = 2131230730;
			public const int Toolbar = 2131230731;
			public const int ToTimeList = 2131230732;
			public const int TxvCountryName = 2131230733;
		}

		public partial class Layout
		{
			public const int Main = 2131296256;
			public const int SelectCountryList = 2131296257;
			public const int SelectTimezoneLayout = 2131296258;
			public const int TimezoneInfo = 2131296259;
		}

		public partial class Menu
		{
			public const int SelectCountryMenu = 2131361792;
		}

		public partial class String
		{
			public const int AddTimeZone = 2131427328;
			public const int dstText = 2131427329;
			public const int InputSearchQuery = 2131427330;
			public const int yourTimeZone = 2131427331;
		}

		public partial class Xml
		{
			public const int CountrycodeXml = 2131492864;
			public const int StandardTimeZones = 2131492865;
		}
	}
}
