using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace Tests;

public class OutlookCalendarTests
{
    private const string Outlook = OutlookCalendarPlugin.TimelineTypeName;
    private const string Calendars = "OutlookCalendars=[{\"Name\":\"Work\",\"Color\":255}]";

    [Fact]
    public void PluginsCommandListsTheOutlookTimelineAndSourceTypes()
    {
        var lines = DocumentTrackingTests.Run("plugins");

        Assert.Contains("ClientPlugins.Timelines.OutlookCalendar: loaded", lines);
        Assert.Contains(lines, line => line.StartsWith($"timeline type: {Outlook} "));
        Assert.Contains(lines, line => line.StartsWith($"source type: {Outlook} "));
    }

    [Fact]
    public void DayViewReportsTheImportErrorThroughTheLoaderCallback()
    {
        // This machine has no COM: the import ends in an error, which the loader hands back.
        Assert.StartsWith("error: ", DocumentTrackingTests.Run("dayview", Outlook, "2026-12-14", Calendars).Last());
    }

    [Fact]
    public void SearchReachesTheImporter()
    {
        // The same error as the day view shows that search also reaches the import.
        Assert.StartsWith("error: ", DocumentTrackingTests.Run("search", Outlook, "2026-12-13", "2026-12-14", Calendars).Last());
    }

    private static OutlookGroups GroupsWithWorkAndDefault(Group defaultGroup)
    {
        // Neither group is the default; the default is added only through SetDefaultGroup.
        var groups = new OutlookGroups { new Group { DisplayName = "Work" }, new Group { DisplayName = "Travel" } };
        groups.SetDefaultGroup(defaultGroup);
        return groups;
    }

    /// <summary>
    /// Only the first category of the list counts. An unknown or empty category falls back to the
    /// default group.
    /// </summary>
    [Theory]
    [InlineData("Work; Travel", "Work")]
    [InlineData("Unknown", "Calendar")]
    [InlineData("", "Calendar")]
    public void TheFirstCategoryPicksTheGroupElseTheCalendarDefault(string categories, string expected)
    {
        Assert.Equal(expected, GroupsWithWorkAndDefault(new Group { DisplayName = "Calendar" }).GetGroup(categories).DisplayName);
    }

    [Fact]
    public void GroupsWithoutADefaultRefuseToPick()
    {
        // Assert.Throws demands exactly Exception; a derived exception type would fail this test.
        Assert.Throws<Exception>(() => new OutlookGroups { new Group { DisplayName = "Work" } }.GetGroup("Work"));
    }

    [Fact]
    public void SettingAnotherDefaultDropsThePreviousOne()
    {
        var first = new Group { DisplayName = "First" };
        var groups = GroupsWithWorkAndDefault(first);
        groups.SetDefaultGroup(new Group { DisplayName = "Second" });

        // The replaced default leaves the collection, so its name no longer matches and the lookup
        // falls back to the new default.
        Assert.DoesNotContain(first, groups);
        Assert.Equal("Second", groups.GetGroup("First").DisplayName);
    }

    [Fact]
    public void OutlookColourIndexesMapToColoursAndOthersAreRefused()
    {
        Assert.Equal(ColorHelper.RgbValuesToColor(0, 123, 211), OutlookGroups.MapOutlookColorToColor(8));
        // Index 26 lies outside the mapped indexes.
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
    }
}
