/*
 * Pairs a jump-list automatic destination with a timestamp in an immutable holder; the constructor
 * sets both values once and they are only read afterward.
 */
using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
    public class AutomaticDestinationWithTimestamp
    {
        public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
        {
            AutomaticDestination = automaticDestination;
            Timestamp = timestamp;
        }

        public AutomaticDestination AutomaticDestination { get; }
        public DateTime Timestamp { get; }
    }
}
