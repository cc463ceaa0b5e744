using System;

namespace RobotAnalyticsUnitySDK
{
    public class RobotAnalyticsClient : IDisposable
    {
        RobotAnalyticsManager mManager;
        bool mLogEvents;

        /// <summary>
        /// Setup for the anonymous uploads to the Robot Analytics servers
        /// mode selects the production or the development server
        /// productID is a per connection ID that identified db collections and acts as a loose key in the event submission payload - set per project to distinguish different client applications or environments
        /// deviceID is the unique identifier for the device the client event occurred on - we recommend hashing the MAC address of the network connection to provide a unique ID used for tracking the client's representation in analytics data, but not exposing anything that would require further investigation to be a personal tracking issue
        /// this is an outward facting object - more accessors to the URL values and what not can be added as needed
        /// serverURL, when given, is the server used in place of the mode's
        /// </summary>
        public RobotAnalyticsClient(OperationMode mode, string productID, Guid deviceID, RobotAnalyticsBuildInfo buildInfo, bool logEvents, string serverURL = null)
        {
            // The mode only picks which server URL is used.
            string server_url = (mode == OperationMode.Production) ? "https://events.example" : "https://events-staging.example";
            mLogEvents = logEvents;
            mManager = new RobotAnalyticsManager(string.IsNullOrEmpty(serverURL) ? server_url : serverURL, productID, deviceID, buildInfo);
            ClientStart = DateTime.UtcNow;
        }

        public RobotAnalyticsBuildInfo BuildInfo
        {
            get { return mManager.BuildInfo; }
        }

        public DateTime ClientStart { get; private set; }

        /// <summary>
        /// Blocks until the worker thread exits, then writes remaining events to disk. Calling it
        /// again returns immediately.
        /// </summary>
        public void Shutdown()
        {
            // this is a sync operation that waits for the worker thread and writes pending events to disk
            mManager.Shutdown();
        }

        public bool IsShutdown()
        {
            return mManager.IsShutdown();
        }

        /// <summary>
        /// use this function to push your events to the event handler
        /// 
        /// Always use the timestamp and update functions of the value object to support erroreous local time stamps
        /// </summary>
        public void EnqueueEvent<T>(T eventRecord) where T : RobotAnalyticsClientEvent
        {
            // Logging happens before the manager is asked, so an event rejected because of
            // shutdown or the cache cap is still logged.
            if (mLogEvents)
            {
                // The substring is removed only from the logged type name. The routing type sent
                // with the event is unchanged.
                string event_type = eventRecord.RobotAnalyticsEventType.Replace("AnalyticsFactTangoClient", string.Empty);
                FCoreUtil.Log("Client analytic event ({0}): {1}", event_type, TangoMeta.JsonHelper.SerializeVerbose(eventRecord));
            }

            mManager.EnqueueEvent(eventRecord);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only explicit disposal shuts down the manager. With no finalizer-side work, an
        /// undisposed client leaves the worker thread running.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Shutdown();
            }
        }
    }
}
