/*
 * Turns batches of analytics events into a compact payload and posts it to the service. An event
 * list is wrapped in HttpEventsWrapper, serialized with settings that write enum names,
 * fixed-format dates and the events' non-public properties, then gzipped and Base64-encoded. The
 * resulting string is what gets cached and later handed to SubmitAnalytics. SubmitAnalytics posts
 * it as a form field with identifying headers and reports success or failure through a callback
 * once the web request completes. Server URL, product ID, device ID and build info are fixed at
 * construction and sent with every request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;

namespace RobotAnalyticsUnitySDK
{
    /// <summary>
    /// Robot Analytics service our HTTP client calls to for submissions and other requests
    /// </summary>
    class AnalyticsHttpClient
    {
        /// <summary>
        /// Built once in the constructor and reused for every payload, so each batch has the same
        /// JSON shape.
        /// </summary>
        private readonly JsonSerializerSettings mSerializationSettings;

        public AnalyticsHttpClient(string serverURL, string productID, Guid deviceID, RobotAnalyticsBuildInfo buildInfo)
        {
            ServerURL = serverURL;
            ProductID = productID;
            DeviceID = deviceID;
            BuildInfo = buildInfo;

            mSerializationSettings = new JsonSerializerSettings();
            // Enums are written by name rather than by numeric value.
            mSerializationSettings.Converters.Add(new StringEnumConverter());
            // Dates are written to the second with no time zone or fractional part.
            mSerializationSettings.Converters.Add(new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
            // Needed because the event properties are internal; the default resolver would skip
            // them and produce empty event objects.
            mSerializationSettings.ContractResolver = new JsonContractResolver();
            // Null-valued properties are left out of the payload entirely.
            mSerializationSettings.NullValueHandling = NullValueHandling.Ignore;
        }

        public string ServerURL { get; private set; }
        public string ProductID { get; private set; }
        public Guid DeviceID { get; private set; }
        public RobotAnalyticsBuildInfo BuildInfo { get; private set; }

        public string GenerateCompressedEventsWrapper(List<RobotAnalyticsClientEvent> events)
        {
            HttpEventsWrapper eventsWrapper = new HttpEventsWrapper(events);
            // Produces a single-line object of the form {"Events":[...]} before compression.
            string uncompressed_string = JsonConvert.SerializeObject(eventsWrapper, Formatting.None, mSerializationSettings);
            return Compress(uncompressed_string);
        }

        public void SubmitAnalytics(string compressedEventsWrapper, Action<bool> callback)
        {
            // A null or empty payload is rejected up front, before any work is queued.
            if (string.IsNullOrEmpty(compressedEventsWrapper))
            {
                throw new ArgumentNullException("compressedEventsWrapper");
            }

            // The form and request are built inside the callback passed to ExecuteOnMainThread, so
            // this method returns without waiting for the upload.
            FUnityServices.ExecuteOnMainThread(() => {
                WWWForm form = new WWWForm();
                // The Base64 text is sent as an ordinary form field named eventsWrapper.
                form.AddField("eventsWrapper", compressedEventsWrapper);

                UnityWebRequest uwr = UnityWebRequest.Post(ServerURL + "/Client/SubmitAnalytics", form);
                uwr.SetRequestHeader("content-type", "application/x-www-form-urlencoded");
                uwr.SetRequestHeader("content-encoding", "gzip");
                uwr.SetRequestHeader("robot-analytics-user-agent", "RobotAnalyticsUnitySDK/1.0");
                uwr.SetRequestHeader("robot-analytics-product-id", ProductID);
                uwr.SetRequestHeader("robot-analytics-device-id", DeviceID.ToString());
                uwr.SetRequestHeader("robot-analytics-build-info", BuildInfo.ToString());

                FUnityServices.WaitForUnityWebRequest(uwr, (uwrResult) => {
                    // The callback gets true only when there was neither a network error nor an
                    // HTTP error status.
                    callback(!uwrResult.isNetworkError && !uwrResult.isHttpError);
                });
            });
        }

        /// <summary>
        /// Gzips the UTF-8 bytes of the string and returns them as Base64, so the result contains
        /// only Base64 characters and no '|'.
        /// </summary>
        static string Compress(string data)
        {
            using (var output = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream can still be read after the gzip stream is
                // disposed; disposing it first flushes the gzip footer into output.
                using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    byte[] uncompressed_data = Encoding.UTF8.GetBytes(data);
                    gzip.Write(uncompressed_data, 0, uncompressed_data.Length);
                }

                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Reverses Compress: Base64-decodes, gunzips and reads the bytes back as UTF-8 text.
        /// </summary>
        static string Decompress(string data)
        {
            using (var input = new MemoryStream(Convert.FromBase64String(data)))
            {
                using (var gzip = new GZipStream(input, CompressionMode.Decompress))
                {
                    using (var result = new MemoryStream())
                    {
                        input.Position = 0;
                        FCoreUtil.CopyTo(gzip, result);
                        return Encoding.UTF8.GetString(result.ToArray());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Internal class to wrap one or more events and give us final control over shape of payload
    /// </summary>
    class HttpEventsWrapper
    {
        public HttpEventsWrapper(List<RobotAnalyticsClientEvent> events)
        {
            // Both a null and an empty list are refused, so a wrapper always carries at least one
            // event.
            if (events == null || events.Count == 0)
            {
                throw new ArgumentNullException("eventsToWrite");
            }

            // The property name Events becomes the top-level JSON key of the payload.
            Events = events;
        }

        public List<RobotAnalyticsClientEvent> Events { get; private set; }
    }

    class JsonContractResolver : DefaultContractResolver
    {
        public JsonContractResolver()
        {
        }

        /// <summary>
        /// Recurses up the base types first, so inherited properties come before a type's own
        /// properties. A name already present is skipped, which means a base-class property wins
        /// over a same-named derived one. Public and non-public instance properties are both
        /// included.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            List<JsonProperty> props = new List<JsonProperty>();
            if (type.BaseType != null)
            {
                props.AddRange(CreateProperties(type.BaseType, memberSerialization));
            }

            var properties = type.GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            for (int i = 0; i < properties.Length; i++)
            {
                var propertyInfo = properties[i];
                if (!props.Exists(x => x.PropertyName == propertyInfo.Name))
                {
                    props.Add(CreateProperty(propertyInfo, memberSerialization));
                }
            }

            return props;
        }

        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty prop = base.CreateProperty(member, memberSerialization);
            // Forcing both flags lets properties with internal or private accessors still be
            // written and read.
            prop.Writable = true;
            prop.Readable = true;
            return prop;
        }
    }
}
