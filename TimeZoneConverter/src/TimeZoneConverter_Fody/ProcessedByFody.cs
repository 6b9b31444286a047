/*
 * Holds the weaving tool and Realm version strings as constants.
 */
namespace TimeZoneConverter_Fody
{
    class ProcessedByFody
    {
        internal const string FodyVersion = "6.0.8.0";
        internal const string Realm = "4.2.0.0";
    }
}
