/*
 * Fetches help-center sections and articles over HTTPS and turns the replies into plain data
 * classes. Each Request method formats a URL, installs a certificate check on the process-wide
 * ServicePointManager and starts an asynchronous GET whose state object carries the request and
 * the caller's callback. The matching Finish method ends the request, reads the whole body, parses
 * it with JsonUtility and calls back with the data and an error flag. The Serializable classes
 * mirror the reply's field names, since JsonUtility matches fields by name.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

namespace Zendesk
{
    [Serializable]
    public class ZendeskSectionDataRoot
    {
        public ZendeskSectionData[] sections;

        public long page;
        public object previous_page;
        public object next_page;
        public long per_page;
        public long page_count;
        public long count;

        public string sort_by;
        public string sort_order;
    }
    [Serializable]
    public class ZendeskSectionData
    {
        public long id;
        public string url;
        public string html_url;
        public long category_id;
        public long position;
        public string sorting;

        public DateTime created_at;
        public DateTime updated_at;

        public string name;
        public string description;
        public string locale;
        public string source_locale;
        public bool outdated;

        public string user_segment_id;
    }

    /// <summary>
    /// Root of an articles reply, with the same paging fields as the sections root but the page
    /// links typed as strings.
    /// </summary>
    [Serializable]
    public class ZendeskArticleDataRoot
    {
        public ZendeskArticleData[] articles;
        public long page;
        public string previous_page;
        public string next_page;
        public long per_page;
        public long page_count;
        public long count;
        public string sort_by;
        public string sort_order;
    }

    [Serializable]
    public class ZendeskArticleData
    {
        public long id;
        public string url;
        public string html_url;
        public long author_id;
        public bool comments_disabled;
        public bool draft;
        public bool promoted;
        public long position;
        public long vote_sum;
        public long vote_count;
        public long section_id;
        public DateTime created_at;
        public DateTime updated_at;
        public string name;
        public string title;
        public string body;
        public string source_locale;
        public string locale;
        public bool outdated;
        public string[] outdated_locales;
        public string[] label_names;
    }

    public static class ZendeskHelper
    {
        /// <summary>
        /// Formatted into the {1} slot of the section URL; the desktop URL below embeds the same
        /// id.
        /// </summary>
        public const ulong CATEGORY_ID = 115001261463;

        public const int DEFAULT_ARTICLE_PAGE_LIMIT = 10;
        public const int DEFAULT_SECTION_PAGE_LIMIT = 100;

        /// <summary>
        /// Slots in both templates: {0} locale, {1} section or category id, {2} page number, {3}
        /// page size.
        /// </summary>
        public const string ZENDESK_ARTICLE_REQUEST_STRING = "https://gamestudio-help.example/api/v2/help_center/{0}/sections/{1}/articles.json?page={2}&per_page={3}";
        public const string ZENDESK_SECTION_REQUEST_STRING = "https://gamestudio-help.example/api/v2/help_center/{0}/categories/{1}/sections.json?page={2}&per_page={3}";

        public const string ZENDESK_DESKTOP_URL = "https://support.gamestudio.example/hc/en-us/categories/115001261463-Hero-Academy-2";

        public const string DEFAULT_LOCALE = "en-us";

        public static void RequestSections(Action<ZendeskSectionDataRoot, bool> onDataReturned, string locale = DEFAULT_LOCALE)
        {
            // Always page 1 with up to DEFAULT_SECTION_PAGE_LIMIT entries, e.g. locale en-us gives
            // .../help_center/en-us/categories/<CATEGORY_ID>/sections.json?page=1&per_page=100.
            var request = WebRequest.Create(string.Format(ZENDESK_SECTION_REQUEST_STRING, locale, CATEGORY_ID, 1, DEFAULT_SECTION_PAGE_LIMIT));
            request.Method = "GET";

            // This static callback applies to every HTTPS request in the process, not only this
            // one, and is set before the request starts so it is in place for the handshake.
            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

            // The request travels in the state object because FinishRequestSections is static and
            // needs it to call EndGetResponse.
            request.BeginGetResponse(FinishRequestSections, new WebRequestSectionCallbackData() {Request = request, OnDataReturned = onDataReturned });
        }

        /// <summary>
        /// Runs when the response arrives, possibly on a thread-pool thread rather than Unity's
        /// main thread, so onDataReturned is called from there too.
        /// </summary>
        private static void FinishRequestSections(IAsyncResult ar)
        {
            WebRequestSectionCallbackData callbackData = ar.AsyncState as WebRequestSectionCallbackData;

            // A state object of any other type ends here with no callback at all.
            if (callbackData == null)
            {
                return;
            }

            bool error = false;
            ZendeskSectionDataRoot sectionData = null;
            try
            {
                using (WebResponse response = callbackData.Request.EndGetResponse(ar))
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string jsonData = reader.ReadToEnd();
                        sectionData = JsonUtility.FromJson<ZendeskSectionDataRoot>(jsonData);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while ending the request, reading or parsing is reduced to this
                // flag; the exception itself is discarded.
                error = true;
            }

            if (callbackData.OnDataReturned != null)
            {
                callbackData.OnDataReturned(sectionData, error);
            }
        }

        public static void RequestArticles(Action<ZendeskArticleDataRoot, long, bool> onDataReturned, long sectionID, string locale = DEFAULT_LOCALE, int page = 1, int pageLimit = DEFAULT_ARTICLE_PAGE_LIMIT)
        {
            // Builds the URL from the section id, page and page size, e.g. page 2 with the default
            // limit asks for page=2&per_page=10, then defers to the URL overload.
            RequestArticles(onDataReturned, string.Format(ZENDESK_ARTICLE_REQUEST_STRING, locale, sectionID, page, pageLimit), sectionID);
        }

        /// <summary>
        /// Takes a ready-made URL; sectionID plays no part in building it and is only carried
        /// through to the callback, 0 by default.
        /// </summary>
        public static void RequestArticles(Action<ZendeskArticleDataRoot, long, bool> onDataReturned, string requestString, long sectionID = 0)
        {
            var request = WebRequest.Create(requestString);
            request.Method = "GET";

            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

            request.BeginGetResponse(FinishRequestArticles, new WebRequestArticleCallbackData() { Request = request, SectionID = sectionID, OnDataReturned = onDataReturned });
        }

        private static void FinishRequestArticles(IAsyncResult ar)
        {
            WebRequestArticleCallbackData callbackData = ar.AsyncState as WebRequestArticleCallbackData;

            if (callbackData == null)
            {
                return;
            }

            bool error = false;
            ZendeskArticleDataRoot articleData = null;
            try
            {
                using (WebResponse response = callbackData.Request.EndGetResponse(ar))
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string jsonData = reader.ReadToEnd();
                        articleData = JsonUtility.FromJson<ZendeskArticleDataRoot>(jsonData);
                    }
                }
            }
            catch (Exception)
            {
                error = true;
            }

            if (callbackData.OnDataReturned != null)
            {
                // The section id from the request is passed back so one callback can tell replies
                // for different sections apart.
                callbackData.OnDataReturned(articleData, callbackData.SectionID, error);
            }
        }

        /// <summary>
        /// Accepts certificates with no policy errors and rejects a name mismatch or missing
        /// certificate at once. Otherwise, for each chain status other than
        /// RevocationStatusUnknown, the chain is rebuilt with online revocation checks over the
        /// entire chain and a one-minute fetch timeout, and any failed rebuild rejects it; a chain
        /// whose only status is RevocationStatusUnknown is accepted.
        /// </summary>
        private static bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            bool isOk = true;
            // If there are errors in the certificate chain, look at each error to determine the cause.
            if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
            {
                if ((sslPolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch | System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
                {
                    return false;
                }

                for (int i = 0; i < chain.ChainStatus.Length; i++)
                {
                    if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
                    {
                        chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                        chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                        chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

                        bool chainIsValid = chain.Build((X509Certificate2)certificate);
                        if (!chainIsValid)
                        {
                            isOk = false;
                        }
                    }
                }
            }
            return isOk;
        }

        /// <summary>
        /// State for an article request: the request to end, the section id to echo back and the
        /// caller's callback.
        /// </summary>
        public class WebRequestArticleCallbackData
        {
            public WebRequest Request;
            public long SectionID;
            public Action<ZendeskArticleDataRoot, long, bool> OnDataReturned;
        }

        public class WebRequestSectionCallbackData
        {
            public WebRequest Request;
            public Action<ZendeskSectionDataRoot, bool> OnDataReturned;
        }
    }
}
