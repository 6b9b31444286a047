/*
 * Drives the app end to end by running Phone.dll as a child process, writing commands to its input
 * and splitting its output into screens, and also checks the store and the converter directly. An
 * end-to-end run with firstRun true deletes default.realm so the app starts with an empty store.
 * Passing false keeps the file, so a second run shows what persisted. Tests run one at a time
 * because they share that file and the SaveTimeZoneOrm instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using NodaTime;
using Realms;
using Realms.Exceptions.Sync;
using TimeZoneConverter.Database;
using TimeZoneConverter.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TimeZoneConverterTests
{
    // Starts the phone, types the commands, and returns each screen it printed (the first is the start).
    private static string[] Phone(bool firstRun, params string[] commands)
    {
        if (firstRun)
            File.Delete(Path.Combine(AppContext.BaseDirectory, "default.realm"));
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Phone.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        using var phone = Process.Start(start);
        // All commands are written at once and the input is closed, so ReadToEnd can finish once
        // the app is done.
        phone.StandardInput.Write(string.Join("\n", commands) + "\n");
        phone.StandardInput.Close();
        // Splitting on "\n== " leaves the first screen with its leading "== " and strips it from
        // the rest, which is why the first screen is matched with "== Select Time Zone" and later
        // ones by their bare titles.
        return phone.StandardOutput.ReadToEnd().Split("\n== ");
    }

    private static DateTime FromTime(string screen) =>
        DateTime.Parse(screen.Split('\n').First(l => l.StartsWith("FromDate: "))[10..] + " " + screen.Split('\n').First(l => l.StartsWith("FromTime: "))[10..]);

    [Fact]
    public void FirstRunAsksForTheZoneAndStartsInTheDevicesZone()
    {
        // Backing out of the first-run picker returns no result, so the converter keeps the
        // device's tzdb zone.
        var screens = Phone(true, "back");
        Assert.StartsWith("== Select Time Zone", screens[0]);
        Assert.Contains("FromZone: " + DateTimeZoneProviders.Tzdb.GetSystemDefault().Id, screens[1]);
    }

    [Fact]
    public void ChosenZonesAreConvertedAndStayAfterRestart()
    {
        var first = Phone(true, "type utc+09", "item 0", "tap AddButton", "type jap", "item 0", "pick 0", "tap AddButton", "search utc-05", "item 0");
        // The last screen of the first run and the opening screen after a restart must both match,
        // showing the rows came back from the store.
        foreach (var screen in new[] { first.Last(), Phone(false)[0] })
        {
            var from = FromTime(screen);
            Assert.Contains("FromZone: UTC+09:00 (UTC+9)", screen);
            Assert.Contains($"  0: {from:yyyy/MM/dd} | {from:HH:mm} | Japan | Asia/Tokyo\n", screen);
            // Tokyo shares the +09 offset, so row 0 equals the from time, while UTC-05 is 14 hours
            // behind: a from time of 10:00 gives 20:00 the day before.
            Assert.Contains($"  1: {from.AddHours(-14):yyyy/MM/dd} | {from.AddHours(-14):HH:mm} | UTC-05:00\n", screen);
        }
    }

    [Fact]
    public void LongTapDeletesTheRowForGood()
    {
        // Typing "utc+1" lists UTC+10:00 first, so UTC+10 is row 0 and Japan row 1 until the hold
        // removes row 0.
        var screens = Phone(true, "type utc+09", "item 0", "tap AddButton", "type utc+1", "item 0", "tap AddButton", "type jap", "item 0", "pick 0", "hold 0");
        Assert.Contains("| UTC+10:00\n", screens[^2]);
        Assert.DoesNotContain("UTC+10:00", screens[^1]);
        Assert.Contains("  0: ", screens[^1]);
        Assert.DoesNotContain("UTC+10:00", Phone(false)[0]);
    }

    [Fact]
    public void DateTimeAndFromZoneRecomputeEveryRow()
    {
        var screens = Phone(true, "type utc+09", "item 0", "tap AddButton", "type united states", "item 0", "pick 0",
            "tap FromDate", "date 2026 7 1", "tap FromTime", "time 12 0", "tap FromZone", "type britain", "item 0", "pick 0");
        // screens[^5] is the screen after the time is set, four commands before the end: 12:00 at
        // +09 is 03:00 UTC, which is 23:00 the previous day in New York at UTC-4 with DST.
        Assert.Contains("  0: 2026/06/30 | 23:00 | United States | America/New_York | DST\n", screens[^5]);
        Assert.Contains("FromZone: Europe/London (UTC+1) Britain (UK)", screens[^1]);
        // The wall time of 12:00 stays when the from zone becomes London at UTC+1, so the same row
        // reads 11:00 UTC minus four hours.
        Assert.Contains("  0: 2026/07/01 | 07:00 | United States | America/New_York | DST\n", screens[^1]);
    }

    [Fact]
    public void SearchFiltersAndLeavingReturnsNothing()
    {
        var screens = Phone(true, "search utc+1", "type jap", "item 0", "back", "up", "tap AddButton", "back");
        // Only offset names with "UTC+1" in them are listed, so UTC+01:00 is absent and +10 to +14
        // remain.
        Assert.Equal("Select Time Zone\n  0: UTC+10:00\n  1: UTC+11:00\n  2: UTC+12:00\n  3: UTC+13:00\n  4: UTC+14:00\n", screens[1]);
        Assert.EndsWith("  0: Japan\n[Select your time zone]\n  pick 0: Asia/Tokyo\n", screens[3]);
        // Opening the to-zone picker and backing out leaves the screen as it was, with no rows.
        Assert.Equal(screens[5].Trim(), screens[7].Trim());
        Assert.DoesNotContain("  0: ", screens[7]);
        // Nothing was chosen, so the next start asks for the zone again.
        Assert.StartsWith("== Select Time Zone", Phone(false)[0]);
    }

    [Fact]
    public void StoreKeepsOneFromZoneAndDeletesOnlyTheFirstOfAName()
    {
        var orm = SaveTimeZoneOrm.Instance;
        orm.SetFromTimeZone(new FromTimeZoneInfo { TimeZoneName = "Asia/Tokyo", LocaleName = "Japan" });
        orm.SetFromTimeZone(new FromTimeZoneInfo { TimeZoneName = "UTC+09:00", UtcTime = "UTC+09" });
        // Only the second from zone remains, and its null LocaleName prints as empty, leaving the
        // trailing space.
        Assert.Equal("UTC+09:00 UTC+09 ", string.Join(" ", Realm.GetInstance().All<FromTimeZoneInfo>().Select(f => $"{f.TimeZoneName} {f.UtcTime} {f.LocaleName}")));
        orm.InitFromTimeZone();
        Assert.Null(orm.GetFromTimeZone());

        orm.InsertToTimeZoneInfo(new ToTimeZoneInfo { Id = 1, TimeZoneName = "Test/Zone" });
        orm.InsertToTimeZoneInfo(new ToTimeZoneInfo { Id = 2, TimeZoneName = "Test/Zone" });
        var count = orm.GetSizeOfToTimeZoneInfos();
        // An unknown name deletes nothing.
        orm.DeleteToTimeZoneInfo("Unknown/Zone");
        Assert.Equal(count, orm.GetSizeOfToTimeZoneInfos());
        orm.DeleteToTimeZoneInfo("Test/Zone");
        // Of two rows named Test/Zone, only Id 1, the first, is removed.
        Assert.Equal(new[] { 2 }, orm.GetToTimeZoneInfos().Where(i => i.TimeZoneName == "Test/Zone").Select(i => i.Id));
    }

    [Fact]
    public void StandardTimesMapToTheirOffsetsAndUnknownZonesKeepThePrevious()
    {
        // UTC±0 is a zero-offset key, so 12:00 converts to 17:00 at UTC+05 and to 02:00 the same
        // day at UTC-10.
        var convert = new TimeZoneConvert(new DateTime(2026, 1, 1, 12, 0, 0), "UTC±0", DateTimeZoneProviders.Tzdb);
        Assert.True(convert.SetToZone("UTC+05", "UTC+05:00"));
        Assert.Equal(new DateTime(2026, 1, 1, 17, 0, 0), convert.GetConvertedDateTime());
        Assert.True(convert.SetToZone("UTC-10", "UTC-10:00"));
        Assert.Equal(new DateTime(2026, 1, 1, 2, 0, 0), convert.GetConvertedDateTime());
        // An unknown zone makes SetFromZone return false and leaves the from zone and its offset
        // unchanged.
        Assert.False(convert.SetFromZone("No/Zone", "No/Zone"));
        Assert.Equal("UTC±0 0", $"{convert.GetFromTime().TimeZoneInfo} {convert.GetFromTime().UtcOffSet}");
        // 01:30 on that day does not exist in London because clocks jump from 01:00 to 02:00, and
        // the constructor lets NodaTime's SkippedTimeException through.
        Assert.Throws<SkippedTimeException>(() => new TimeZoneConvert(new DateTime(2026, 3, 29, 1, 30, 0), "Europe/London", DateTimeZoneProviders.Tzdb));
    }

    [Fact]
    public void CallerCatchesSubscriptionException()
    {
        try
        {
            // The exception is built through its non-public constructor by reflection, and the
            // catch checks that the message survives the throw.
            throw (Exception)Activator.CreateInstance(typeof(SubscriptionException), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "query failed" }, null);
        }
        catch (SubscriptionException e)
        {
            Assert.Equal("query failed", e.Message);
        }
    }
}
