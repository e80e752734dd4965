/*
 * Reads appointments from one or more Outlook calendars over COM and turns each accepted
 * appointment into an Activity with a group. It first attaches to a running Outlook instance and
 * creates a new one only when attaching fails with a COMException. It loads the mailbox categories
 * into an OutlookGroups list. For each calendar it opens the folder, sorts its items by Start,
 * turns on IncludeRecurrences and restricts the items to the range, in that order. Appointments
 * without a reminder are clipped to the range; appointments with a reminder span the whole range
 * and are marked inactive.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static partial class OutlookCalendarImporter
    {
        /// <summary>
        /// getNewGroup and getNewActivity are factories for every group and activity created here.
        /// useCategories chooses between grouping by Outlook category and grouping by subject.
        /// dayStartShift is used only in the test for appointments that have a reminder.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories,
            Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            object outlook = null;

            try
            {
                try
                {
                    // Get outlook
                    try
                    {
                        // Get running instance of Outlook
                        outlook = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (System.IO.FileNotFoundException ex)
                    {
                        // Only a FileNotFoundException whose message contains this text is
                        // retried. It is logged, and GetActiveObject is called once more; if that
                        // second call throws a COMException, the outer catch creates a new
                        // instance.
                        if (!ex.Message.Contains("Cannot open Microsoft Outlook"))
                            throw;

                        ApplicationLog.WriteError(ex);
                        outlook = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException ex)
                {
                    // Log exception
                    ApplicationLog.WriteError(ex);

                    // Create a new instance of Outlook
                    outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }

                // Create a list of allevents
                List<Activity> allEvents = new List<Activity>();

                // Create a list of groups
                var groups = new OutlookGroups();

                // Fetch the mapi
                var mapi = Invoke(outlook, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");

                // Add categories
                try
                {
                    // Any COMException in this block skips category groups entirely, and the
                    // import continues with only the per-calendar groups.
                    var categories = (System.Collections.IEnumerable)Invoke(mapi, "Categories", BindingFlags.GetProperty);

                    foreach (object category in categories)
                    {
                        // New group
                        Group group = getNewGroup();

                        // DisplayName, DisplayKey and SourceId all receive the category name,
                        // because GetGroup later matches categories by DisplayName.
                        group.DisplayName = Invoke(category, "Name", BindingFlags.GetProperty).ToString();
                        group.DisplayKey = group.DisplayName;
                        // A color index outside 0–25 throws ArgumentOutOfRangeException, which is
                        // not a COMException, so it escapes the surrounding catch and ends the
                        // whole import.
                        group.Color = OutlookGroups.MapOutlookColorToColor((int)Invoke(category, "Color", BindingFlags.GetProperty));
                        group.SourceId = group.DisplayName;
                        groups.Add(group);
                    }

                    Marshal.ReleaseComObject(categories);
                }
                catch (COMException) { }

                // The filter keeps items that overlap the range (Start ≤ to and End ≥ from). The
                // "g" format is the current culture's short date plus short time, so seconds are
                // dropped from both bounds.
                string strFilter = "[Start] <= \"" + to.ToString("g") + "\" AND [End] >= \"" + from.ToString("g") + "\"";

                // Get calendar (or calendars)
                foreach (OutlookCalendar outlookCalendar in outlookCalendars)
                {
                    // Check if calendar id is feeded
                    var outlookFolder = outlookCalendar.OutlookCalendarId == null
                        ? Invoke(mapi, "GetDefaultFolder", BindingFlags.InvokeMethod, 9)
                        : Invoke(mapi, "GetFolderFromID", BindingFlags.InvokeMethod, outlookCalendar.OutlookCalendarId);

                    // Get all items
                    var calendarItems = Invoke(outlookFolder, "Items", BindingFlags.InvokeMethod);

                    // Create a new group for the calendar
                    Group calendarGroup = getNewGroup();
                    // SourceId is the calendar id, which is null when the default folder was used.
                    calendarGroup.DisplayName = outlookCalendar.Name;
                    calendarGroup.DisplayKey = calendarGroup.DisplayName;
                    calendarGroup.SourceId = outlookCalendar.OutlookCalendarId;
                    // SetDefaultGroup replaces the previous calendar's group, so at any time the
                    // list holds the categories plus only the current calendar's group, which is
                    // the fallback for GetGroup.
                    calendarGroup.Color = outlookCalendar.Color;

                    // Set as default group
                    groups.SetDefaultGroup(calendarGroup); // Group by calendar

                    // Sort by Start time
                    Invoke(calendarItems, "Sort", BindingFlags.InvokeMethod, "[Start]", false);

                    // Include recurring events
                    Invoke(calendarItems, "IncludeRecurrences", BindingFlags.SetProperty, true);

                    // Restrict items to the search range
                    var filteredItems = Invoke(calendarItems, "Restrict", BindingFlags.InvokeMethod, strFilter);

                    // Get first calendar item
                    var calendarItem = Invoke(filteredItems, "GetFirst", BindingFlags.InvokeMethod);

                    // Create a dictionary of groups - used only when categories is disabled
                    var calendarSubgroups = new Dictionary<string, Group>();

                    // Iterate entries
                    while (calendarItem != null)
                    {
                        // Fetch item details
                        DateTime eventStart = (DateTime)Invoke(calendarItem, "Start", BindingFlags.GetProperty);
                        DateTime eventEnd = (DateTime)Invoke(calendarItem, "End", BindingFlags.GetProperty);
                        // ReminderSet decides between the two branches below: overlap-and-clip, or
                        // whole-range inactive.
                        bool reminderSet = (bool)Invoke(calendarItem, "ReminderSet", BindingFlags.GetProperty);

                        // Events without reminder must overlap the search range and have a positive duration
                        bool inRange = !reminderSet && eventStart <= to && eventEnd >= from && eventStart < eventEnd;

                        // An item without a reminder needs a positive length, so an item whose
                        // start equals its end is skipped. An item with a reminder skips the
                        // overlap test and passes when its unshifted start is no later than the
                        // shifted start date of from.
                        if (inRange || (reminderSet && eventStart.FromUnshiftedDateTime() <= from.AsStartDate(dayStartShift)))
                        {
                            string description = Invoke(calendarItem, "Subject", BindingFlags.GetProperty).ToString();
                            string location = Invoke(calendarItem, "Location", BindingFlags.GetProperty).ToString();
                            string organizer = Invoke(calendarItem, "Organizer", BindingFlags.GetProperty).ToString();
                            string sourceId = Invoke(calendarItem, "GlobalAppointmentID", BindingFlags.GetProperty).ToString();
                            string tooltip = Invoke(calendarItem, "Description", BindingFlags.GetProperty).ToString();

                            Activity activity = getNewActivity();
                            activity.SourceId = sourceId;
                            // A subject "Planning" with organizer "Team" gives "Planning <Team>";
                            // an empty organizer leaves just the subject.
                            activity.DisplayName = description + (string.IsNullOrEmpty(organizer) ? "" : $" <{organizer}>");

                            // Use categories or fixed group
                            string categories = Invoke(calendarItem, "Categories", BindingFlags.GetProperty).ToString();
                            // With categories, the first listed category picks the group, and
                            // items with no match or no category fall back to this calendar's
                            // group.
                            if (useCategories)
                            {
                                activity.Group = groups.GetGroup(categories);
                            }
                            else
                            {
                                // Store as custom group
                                if (!calendarSubgroups.ContainsKey(description.ToLower()))
                                {
                                    // Create a new Group
                                    Group group = getNewGroup();
                                    // Subject groups are keyed by the lower-cased subject, so
                                    // "Standup" and "standup" share the group named after
                                    // whichever came first. The dictionary is recreated for each
                                    // calendar, so the same subject in two calendars yields two
                                    // groups.
                                    group.DisplayName = description;
                                    group.DisplayKey = group.DisplayName;
                                    group.Color = RandomColorGenerator.GetRandomColor(description);
                                    group.SourceId = description;
                                    calendarSubgroups.Add(description.ToLower(), group);
                                }
                                activity.Group = calendarSubgroups[description.ToLower()];
                            }

                            // Set tooltip
                            string summary = !string.IsNullOrEmpty(location)
                                ? (!string.IsNullOrEmpty(tooltip)
                                    ? $"Location: {location}{Environment.NewLine}{tooltip}"
                                    : $"Location: {location}")
                                : string.IsNullOrEmpty(tooltip)
                                    ? ""
                                    : tooltip;
                            // Location "Room 1" with body "Agenda" gives "Location: Room 1", a
                            // newline and then "Agenda". Only one of them gives that part alone;
                            // neither gives an empty string.
                            activity.TooltipDescription = summary;
                            // The details and tooltip texts are built by the plugin helpers from
                            // the display name and the summary.
                            activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(summary);
                            activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(summary);

                            if (reminderSet)
                            {
                                // Items with a reminder are stretched to the full requested range
                                // and marked inactive rather than clipped.
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Clip the event to the search range
                                activity.StartTime = (from > eventStart ? from : eventStart);
                                // With a range of 09:00–17:00, an event running 08:00–10:00
                                // becomes 09:00–10:00.
                                activity.EndTime = (to < eventEnd ? to : eventEnd);
                            }

                            // Add activity
                            allEvents.Add(activity);
                        }

                        // Release
                        Marshal.ReleaseComObject(calendarItem);

                        // Next event
                        calendarItem = Invoke(filteredItems, "GetNext", BindingFlags.InvokeMethod);
                    }

                    // Release resources
                    Marshal.ReleaseComObject(calendarItems);
                    // Each calendar's items collection and folder are released before the next
                    // calendar is opened.
                    Marshal.ReleaseComObject(outlookFolder);
                }

                Marshal.ReleaseComObject(mapi);

                // Activities are ordered calendar by calendar in the input order, and within each
                // calendar by ascending Start.
                return allEvents.ToArray();
            }
            finally
            {
                // Releasing in the finally block frees the Outlook reference even when reading
                // items throws.
                if (outlook != null)
                    Marshal.ReleaseComObject(outlook);
            }
        }
    }
}
