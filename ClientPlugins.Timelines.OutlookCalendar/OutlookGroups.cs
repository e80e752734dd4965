/*
 * Holds the groups built during one import and tracks which of them is the current default.
 * SetDefaultGroup swaps the default in place and keeps it inside the list. MapOutlookColorToColor
 * turns an Outlook category color index into an RGB color. GetGroup resolves a semicolon-separated
 * category string to a group, falling back to the default.
 */
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// A plain List&lt;Group&gt;, so callers add category groups with Add, and the default group is
    /// stored in the same list.
    /// </summary>
    public class OutlookGroups : List<Group>
    {
        /// <summary>
        /// Null until SetDefaultGroup is first called; GetGroup throws while it is null.
        /// </summary>
        private Group _DefaultGroup = null;

        public Group DefaultGroup
        {
            get { return _DefaultGroup; }
        }

        public void SetDefaultGroup(Group defaultGroup)
        {
            // Removing the previous default keeps only one calendar group in the list. On the
            // first call the default is null, Contains is false and nothing is removed.
            if (Contains(_DefaultGroup))
                Remove(_DefaultGroup);
            _DefaultGroup = defaultGroup;
            Add(_DefaultGroup);
        }

        /// <summary>
        /// Accepts indices 0 through 25 only; any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            // Convert OlCategoryColor to RGB
            switch (outlookColor)
            {
                case 0: return ColorHelper.RgbValuesToColor(200, 200, 200); // No color
                case 1: return ColorHelper.RgbValuesToColor(221, 77, 85); // Red
                case 2: return ColorHelper.RgbValuesToColor(213, 104, 37); // Orange
                case 3: return ColorHelper.RgbValuesToColor(235, 177, 44); // Peach
                case 4: return ColorHelper.RgbValuesToColor(250, 201, 32); // Yellow
                case 5: return ColorHelper.RgbValuesToColor(174, 193, 31); // Green
                case 6: return ColorHelper.RgbValuesToColor(82, 148, 73); // Teal
                case 7: return ColorHelper.RgbValuesToColor(20, 181, 207); // Olive
                case 8: return ColorHelper.RgbValuesToColor(0, 123, 211); // Blue
                case 9: return ColorHelper.RgbValuesToColor(111, 77, 211); // Purple
                case 10: return ColorHelper.RgbValuesToColor(204, 73, 190); // Maroon
                case 11: return ColorHelper.RgbValuesToColor(204, 0, 148); // Steel
                case 12: return ColorHelper.RgbValuesToColor(220, 58, 103); // Dark Steel
                case 13: return ColorHelper.RgbValuesToColor(100, 100, 100); // Gray
                case 14: return ColorHelper.RgbValuesToColor(23, 23, 23); // Dark Gray
                case 15: return ColorHelper.RgbValuesToColor(17, 17, 17); // Black
                case 16: return ColorHelper.RgbValuesToColor(179, 94, 122); // Dark Red
                case 17: return ColorHelper.RgbValuesToColor(211, 171, 52); // Dark Orange
                case 18: return ColorHelper.RgbValuesToColor(245, 214, 56); // Dark Peach
                case 19: return ColorHelper.RgbValuesToColor(255, 229, 0); // Dark Yellow
                case 20: return ColorHelper.RgbValuesToColor(162, 44, 17); // Dark Green
                case 21: return ColorHelper.RgbValuesToColor(132, 160, 125); // Dark Teal
                case 22: return ColorHelper.RgbValuesToColor(175, 174, 198); // Dark Olive
                case 23: return ColorHelper.RgbValuesToColor(128, 151, 159); // Dark Blue
                case 24: return ColorHelper.RgbValuesToColor(212, 201, 172); // Dark Purple
                case 25: return ColorHelper.RgbValuesToColor(217, 100, 220); // Dark Maroon
                default: throw new ArgumentOutOfRangeException("Invalid Outlook Color");
            }
        }

        /// <summary>
        /// Only the first category counts, trimmed. For "Work; Travel" the lookup is "Work", an
        /// exact case-sensitive DisplayName match, and a missing match returns DefaultGroup.
        /// Because the default group is in the list, a category equal to the calendar's name also
        /// matches it.
        /// </summary>
        public Group GetGroup(string categories)
        {
            // Check DefaultGroup
            if (DefaultGroup == null) throw new Exception("Default group is not defined");

            // Check categories
            if (string.IsNullOrEmpty(categories)) return DefaultGroup;

            // Separate categories by semicolon
            string category = categories.Split(';').First().Trim();

            // Find group
            Group group = this.FirstOrDefault(x => x.DisplayName == category);

            // Return result
            return group == null ? DefaultGroup : group;
        }
    }
}
