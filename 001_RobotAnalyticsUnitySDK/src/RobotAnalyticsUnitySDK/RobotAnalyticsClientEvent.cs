using System;

namespace RobotAnalyticsUnitySDK
{
    /// <summary>
    /// Robot Analytics client side event base class
    /// </summary>
    public abstract class RobotAnalyticsClientEvent
    {
        /// <summary>
        /// Supplies the time used to stamp new events; when unset, events use DateTime.UtcNow.
        /// </summary>
        public delegate DateTime GetAppDateTimeDelegate();

        /// <summary>
        /// Allows us to use an app-side timekeeping object. Use this if you use a networked
        /// time source and have it behind an NTP Date object that corrects for local time against
        /// the distant time source. Setting it ensures that all events use that NTP object for their
        /// time stamp instead of the default DateTime.UtcNow call.
        /// </summary>
        public static GetAppDateTimeDelegate GetAppDateTime = null;

        /// <summary>
        /// Base event object, sets up sequence number and creation date
        /// </summary>
        public RobotAnalyticsClientEvent()
        {
            // The static is read once into a local, so a concurrent reassignment between the null
            // check and the call cannot cause a null invocation.
            RobotAnalyticsClientEvent.GetAppDateTimeDelegate app_get_date_time = RobotAnalyticsClientEvent.GetAppDateTime;

            DateTime effective_time = app_get_date_time != null ? app_get_date_time() : DateTime.UtcNow;
            this.UniqueRecordID = Guid.NewGuid();
            // The sequence number is the tick count (100 ns units) of the same instant as
            // CreatedOn. Two events created within one tick therefore share a number.
            this.EventSequenceNumber = effective_time.Ticks;
            this.CreatedOn = effective_time;
        }

        /// <summary>
        /// EventType is used to route the event on the DB side of idea - do not change!
        /// </summary>
        internal string RobotAnalyticsEventType { get { return GetType().Name; } }

        /// <summary>
        /// Guid used to identify this unique event record while looking at the DB
        /// </summary>
        internal Guid UniqueRecordID { get; set; }

        /// <summary>
        /// Guid unique to the device the app is running on. 
        /// If you need the game/hardware setup to be similar, use something like the hash of MAC addresses
        /// If you need to count unique devices/users based on event records, use the object's unique identifier
        /// </summary>
        internal Guid DeviceID { get; set; }

        /// <summary>
        /// Unique event/record tick count used for determining linear event flow, also helpful for determining time passed while event objects are un-populated at start or unused at end of game cycles
        /// </summary>
        internal long EventSequenceNumber { get; set; }

        /// <summary>
        /// The time, in UTC, the event was created in RAM - recorded as a DateTime object
        /// </summary>
        internal DateTime CreatedOn { get; set; }

        /// <summary>
        /// The time, in the device's local tie zone, the event was created in RAM - recorded as a DateTime object
        /// </summary>
        internal DateTime CreatedOnLocal { get; set; }

        /// <summary>
        /// Major version number of the app the client is running on
        /// </summary>
        internal UInt32 MajorVersion { get; set; }

        /// <summary>
        /// Minor version number of the app the client is running on
        /// </summary>
        internal UInt32 MinorVersion { get; set; }

        /// <summary>
        /// Build number of the app the client is running on
        /// </summary>
        internal UInt32 BuildNumber { get; set; }

        /// <summary>
        /// Revision number of the app the client is running on
        /// </summary>
        internal UInt32 Revision { get; set; }
    }
}
