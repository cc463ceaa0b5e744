/*
 * Buffers analytics events in memory, groups them into batches of up to 32, persists each batch to
 * a file and uploads batches from a background thread. Callers add events through EnqueueEvent
 * under a lock, and the worker thread swaps that list out, compresses batches, queues them and
 * sends one at a time. On startup the worker reloads leftover batch files from earlier runs. A
 * successful send deletes the batch file and resets the retry delay. A failed send re-queues the
 * batch and lengthens the delay by one second, up to five minutes. Shutdown stops the worker and
 * writes any remaining events to disk so a later run can send them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace RobotAnalyticsUnitySDK
{
    /// <summary>
    /// Robot Analytics client submission handler - used to upload an array of events to the proper service
    /// </summary>
    class RobotAnalyticsManager
    {
        private const string FILE_EXTENSION = ".events";
        /// <summary>
        /// Cap on events held and not yet sent, counting in-memory, staged and reloaded on-disk
        /// events; once reached, new events are dropped.
        /// </summary>
        private const int MAX_CACHED_EVENTS = 2000;
        private const int MAX_EVENT_BATCH_SIZE = 32;        // adjust batch size to test against number of concurrent users of anticipated production environment
        /// <summary>
        /// Fewer than a full batch of pending events is flushed at most once per this many seconds.
        /// </summary>
        private const int MAX_SECONDS_BETWEEN_PENDING_PROCESSES = 2;
        private const int MAX_SEND_DELAY_IN_SECONDS = 300;  //  5 minutes max is plenty - client will ramp to that if server isn't available, while batches stay cached on disk

        private readonly AnalyticsHttpClient mAnalyticsHttpClient;
        private readonly string mWorkingDirectory;
        private readonly object mEnqueueEventLock;
        private readonly object mStagedBatchesLock;
        /// <summary>
        /// Guards writes to mNextSendDelayInSeconds from the send callback; the worker reads it
        /// with Interlocked.Read.
        /// </summary>
        private readonly object mNextSendDelayLock;
        /// <summary>
        /// Receives new events from EnqueueEvent; only touched under mEnqueueEventLock.
        /// </summary>
        private List<RobotAnalyticsClientEvent> mEnqueuedEvents;
        /// <summary>
        /// Used by the batching code after a swap with mEnqueuedEvents; it is cleared after each
        /// pass, so it is empty whenever the two lists are swapped.
        /// </summary>
        private List<RobotAnalyticsClientEvent> mPendingEvents;
        private Queue<RobotAnalyticsClientEventBatch> mStagedBatches;
        private Thread mWorker;
        /// <summary>
        /// Seconds to wait between send attempts: 0 after a success, plus one per failure up to
        /// MAX_SEND_DELAY_IN_SECONDS.
        /// </summary>
        private long mNextSendDelayInSeconds;
        private long mIsShutdown;
        /// <summary>
        /// Events not yet confirmed sent; raised on enqueue and by reloaded files, lowered only
        /// when a batch upload succeeds.
        /// </summary>
        private long mCachedEventsCount;
        /// <summary>
        /// Events waiting in mEnqueuedEvents, read by the worker without taking the lock to decide
        /// when to batch.
        /// </summary>
        private long mPendingEventsCount;

        public RobotAnalyticsManager(string serverURL, string productID, Guid deviceID, RobotAnalyticsBuildInfo buildInfo)
        {
            mAnalyticsHttpClient = new AnalyticsHttpClient(serverURL, productID, deviceID, buildInfo);
            mWorkingDirectory = Path.Combine(FUtil.PersistentDataPath, "Analytics");
            if (!Directory.Exists(mWorkingDirectory))
            {
                Directory.CreateDirectory(mWorkingDirectory);
            }

            mEnqueueEventLock = new object();
            mStagedBatchesLock = new object();
            mNextSendDelayLock = new object();

            mEnqueuedEvents = new List<RobotAnalyticsClientEvent>();
            mPendingEvents = new List<RobotAnalyticsClientEvent>();
            mStagedBatches = new Queue<RobotAnalyticsClientEventBatch>();

            // The worker starts right away, and the first thing it does is load leftover batch
            // files.
            mWorker = new Thread(ThreadProc);
            mWorker.Name = "WriterThread";
            mWorker.Start();
        }

        public string ServerUrl
        {
            get
            {
                return mAnalyticsHttpClient.ServerURL;
            }
        }

        public string ProductID
        {
            get
            {
                return mAnalyticsHttpClient.ProductID;
            }
        }

        public Guid DeviceID
        {
            get
            {
                return mAnalyticsHttpClient.DeviceID;
            }
        }

        public RobotAnalyticsBuildInfo BuildInfo
        {
            get
            {
                return mAnalyticsHttpClient.BuildInfo;
            }
        }

        public bool IsShutdown()
        {
            return Interlocked.Read(ref mIsShutdown) > 0;
        }

        public void Shutdown()
        {
            // Only the first caller flips the flag and goes on; any later call returns at once
            // without waiting.
            if (Interlocked.CompareExchange(ref mIsShutdown, 1, 0) > 0)
            {
                return;
            }

            // Waits for the worker loop to see the flag, which can take up to one 250 ms sleep
            // plus the current pass.
            mWorker.Join();
            // Events still in memory are batched and written to .events files; the returned list
            // is not sent, but a manager constructed later reloads those files.
            ProcessPendingEventsIntoBatches();
        }

        public bool EnqueueEvent<T>(T eventRecord) where T : RobotAnalyticsClientEvent
        {
            // After shutdown, events are refused and the caller gets false.
            if(IsShutdown())
            {
                return false;
            }

            // store a local copy of the config in case it changes during run 
            eventRecord.DeviceID = DeviceID;
            eventRecord.MajorVersion = BuildInfo.MajorVersion;
            eventRecord.MinorVersion = BuildInfo.MinorVersion;
            eventRecord.BuildNumber = BuildInfo.BuildNumber;
            eventRecord.Revision = BuildInfo.Revision;

            lock (mEnqueueEventLock)
            {
                // The check and the increments happen inside the same lock, so concurrent callers
                // cannot push the count past the cap.
                if (Interlocked.Read(ref mCachedEventsCount) < MAX_CACHED_EVENTS)
                {
                    Interlocked.Increment(ref mCachedEventsCount);
                    Interlocked.Increment(ref mPendingEventsCount);
                    mEnqueuedEvents.Add(eventRecord);
                    return true;
                }
            }

            return false;
        }

        private void ThreadProc()
        {
            // load cached batches, if any
            string[] some_cached_files = Directory.GetFiles(mWorkingDirectory, "*" + FILE_EXTENSION);
            // Each file holds "count|base64 payload"; a file that cannot be read or parsed is
            // deleted and its events are lost.
            foreach (string curr_file in some_cached_files)
            {
                try
                {
                    string curr_contents = File.ReadAllText(curr_file);
                    string[] curr_parts = curr_contents.Split('|');
                    RobotAnalyticsClientEventBatch new_batch = new RobotAnalyticsClientEventBatch();
                    new_batch.FileName = curr_file;
                    new_batch.EventsCount = Convert.ToInt32(curr_parts[0]);
                    new_batch.CompressedEventsString = curr_parts[1];
                    // Reloaded events count toward the cache cap until they are sent.
                    Interlocked.Add(ref mCachedEventsCount, new_batch.EventsCount);
                    mStagedBatches.Enqueue(new_batch);
                }
                catch
                {
                    try
                    {
                        File.Delete(curr_file);
                    }
                    catch
                    {

                    }
                }
            }

            // MinValue makes the first time check pass at once, so early events and staged batches
            // go out without waiting.
            DateTime last_event_process = DateTime.MinValue;
            DateTime last_batch_send = DateTime.MinValue;

            while (!IsShutdown())
            {
                bool process_pending_events = false;
                long pending_events_count = Interlocked.Read(ref mPendingEventsCount);
                // A full batch's worth is flushed at once; a smaller number waits until two
                // seconds have passed since the last flush.
                if (pending_events_count >= MAX_EVENT_BATCH_SIZE)
                {
                    process_pending_events = true;
                }
                else if (pending_events_count > 0)
                {
                    if (last_event_process <= DateTime.UtcNow.AddSeconds(-MAX_SECONDS_BETWEEN_PENDING_PROCESSES))
                    {
                        process_pending_events = true;
                    }
                }

                if (process_pending_events)
                {
                    List<RobotAnalyticsClientEventBatch> new_batches = ProcessPendingEventsIntoBatches();
                    if (new_batches != null)
                    {
                        lock (mStagedBatchesLock)
                        {
                            foreach (RobotAnalyticsClientEventBatch curr_batch in new_batches)
                            {
                                mStagedBatches.Enqueue(curr_batch);
                            }
                        }
                        // The batches now sit in mStagedBatches, so the local list is no longer
                        // needed.
                        new_batches.Clear();
                    }

                    last_event_process = DateTime.UtcNow;
                }

                long next_send_delay = Interlocked.Read(ref mNextSendDelayInSeconds);
                // With a delay of 0 this passes every pass, so up to one batch is sent per 250 ms
                // loop; after three failures a batch goes out at most every 3 seconds.
                if (last_batch_send <= DateTime.UtcNow.AddSeconds(-next_send_delay))
                {
                    RobotAnalyticsClientEventBatch event_batch = null;
                    lock(mStagedBatchesLock)
                    {
                        if (mStagedBatches.Count > 0)
                        {
                            event_batch = mStagedBatches.Dequeue();
                        }
                    }

                    // SendBatch returns right after starting the upload, so another batch may be
                    // sent on a later pass while this one is still in flight.
                    SendBatch(event_batch);
                    last_batch_send = DateTime.UtcNow;
                }

                Thread.Sleep(250);
            }
        }

        private List<RobotAnalyticsClientEventBatch> ProcessPendingEventsIntoBatches()
        {
            lock (mEnqueueEventLock)
            {
                if (mEnqueuedEvents.Count > 0)
                {
                    // Exchanging the two lists under the lock lets producers keep adding to a
                    // fresh list while batching and file writes run outside the lock.
                    FCoreUtil.Swap(ref mEnqueuedEvents, ref mPendingEvents);
                    Interlocked.Exchange(ref mPendingEventsCount, 0);
                }
            }

            // Also reached when both lists are empty, for example during Shutdown with nothing
            // queued.
            if (mPendingEvents.Count == 0)
            {
                return null;
            }

            List<RobotAnalyticsClientEventBatch> processed_batches = new List<RobotAnalyticsClientEventBatch>();

            List<RobotAnalyticsClientEvent> batch_of_events = new List<RobotAnalyticsClientEvent>();
            int max_event_index = mPendingEvents.Count - 1;
            // Cuts the list into consecutive batches: 70 events give batches of 32 (closed at
            // i=31), 32 (at i=63) and 6 (at the last index, 69).
            for (int i = 0; i < mPendingEvents.Count; ++i)
            {
                if (batch_of_events.Count < MAX_EVENT_BATCH_SIZE)
                {
                    batch_of_events.Add(mPendingEvents[i]);
                }

                if (i == max_event_index || batch_of_events.Count == MAX_EVENT_BATCH_SIZE)
                {
                    RobotAnalyticsClientEventBatch new_batch = new RobotAnalyticsClientEventBatch();
                    // The file is named after the first event's unique record ID.
                    new_batch.FileName = Path.Combine(mWorkingDirectory, batch_of_events[0].UniqueRecordID.ToString() + FILE_EXTENSION);
                    new_batch.EventsCount = batch_of_events.Count;
                    new_batch.CompressedEventsString = mAnalyticsHttpClient.GenerateCompressedEventsWrapper(batch_of_events);
                    try
                    {
                        // The event count is written before the '|' so the count can be restored
                        // on reload without decompressing.
                        File.WriteAllText(new_batch.FileName, new_batch.EventsCount + "|" + new_batch.CompressedEventsString, Encoding.UTF8);
                    }
                    catch
                    {
                        // If the write fails the batch is still queued, but only in memory; a null
                        // FileName tells SendBatch there is no file to delete.
                        new_batch.FileName = null;
                    }
                    processed_batches.Add(new_batch);
                    batch_of_events.Clear();
                }
            }

            // The list is cleared so it is empty again before the next swap.
            mPendingEvents.Clear();
            return processed_batches;
        }

        private void SendBatch(RobotAnalyticsClientEventBatch batch)
        {
            // The worker calls this even when no batch was staged, passing null.
            if (batch == null)
            {
                return;
            }

            mAnalyticsHttpClient.SubmitAnalytics(batch.CompressedEventsString, (bool success) => {
                if (success)
                {
                    // Frees cache room for as many events as the batch held.
                    Interlocked.Add(ref mCachedEventsCount, -batch.EventsCount);

                    lock (mNextSendDelayLock)
                    {
                        if (mNextSendDelayInSeconds != 0)
                        {
                            // Any success resets the delay, so the next batch can be sent on the
                            // next loop pass.
                            mNextSendDelayInSeconds = 0;
                        }
                    }

                    // Removing the file stops the batch from being reloaded and sent again by a
                    // later run.
                    if (!string.IsNullOrEmpty(batch.FileName))
                    {
                        try
                        {
                            if (File.Exists(batch.FileName))
                            {
                                File.Delete(batch.FileName);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                else
                {
                    lock (mNextSendDelayLock)
                    {
                        // Each failure adds one second to the delay, so it reaches the five-minute
                        // cap only after 300 consecutive failures.
                        if (mNextSendDelayInSeconds < MAX_SEND_DELAY_IN_SECONDS)
                        {
                            ++mNextSendDelayInSeconds;
                        }
                    }

                    lock (mStagedBatchesLock)
                    {
                        // The failed batch goes to the back of the queue, so other staged batches
                        // are tried before it again.
                        mStagedBatches.Enqueue(batch);
                    }
                }
            });
        }

        /// <summary>
        /// One staged upload unit: the compressed payload, its event count and the backing file
        /// path, or null when it has no file.
        /// </summary>
        class RobotAnalyticsClientEventBatch
        {
            public RobotAnalyticsClientEventBatch()
            {

            }

            public string FileName { get; set; }
            public string CompressedEventsString { get; set; }
            public int EventsCount { get; set; }
        }
    }
}
