/*
 * Runs one download on a temporary GameObject that survives scene loads. Create starts either a
 * WWW load (cache copies, via file URL) or an HTTP GET, then a coroutine waits for it. On error it
 * fires Failed. On success it fires Succeeded, whose return value can veto caching, then stores
 * the bytes through FDownloadManager if requested. The object destroys itself right after the
 * handlers run.
 */
using UnityEngine;
using System.Collections;

public class FDownloadEntry : MonoBehaviour {

    /// <summary>
    /// The return value allows caching; with several subscribers only the last one's result counts.
    /// </summary>
    public delegate bool SuccessHandler(FDownloadEntry downloadEntry);
    public delegate void FailedHandler(FDownloadEntry downloadEntry, string errorMessage);

    protected WWW mDownloader;
    protected HTTP.Request mHTTPRequest;

    protected string mOriginalURL;

    public event SuccessHandler Succeeded;
    public event FailedHandler Failed;

    public string OriginalURL {
        get { return mOriginalURL; }
    }

    /// <summary>
    /// Backed by the WWW loader, which exists only for cache loads.
    /// </summary>
    public string URL {
        get { return mDownloader.url; }
    }

    public float CacheTTL {
        get;
        set;
    }

    public bool FromCache {
        get;
        set;
    }

    /// <summary>
    /// Returns null while the HTTP request has no response.
    /// </summary>
    public byte[] Bytes {
        get {
            if (FromCache) {
                return mDownloader.bytes;
            }
            else {
                if (mHTTPRequest.response == null) {
                    return null;
                }
                return mHTTPRequest.response.Bytes;
            }
        }
    }

    public Texture2D MakeTexture2D() {
        if (FromCache) {
            return mDownloader.textureNonReadable;
        }
        else {
            if (mHTTPRequest.response == null) {
                return null;
            }
            // The 4x4 size is only a starting size; LoadImage resizes the texture to the decoded
            // image.
            Texture2D texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            texture.LoadImage(Bytes);
            return texture;
        }
    }

    public static FDownloadEntry Create(
        string url, string originalURL, bool saveToCache, float cacheTTL,
        bool fromCache) {

        var go = new GameObject("zDownloadEntry(" + url + ")");
        DontDestroyOnLoad(go);

        var entry = go.AddComponent<FDownloadEntry>();
        if (fromCache) {
            entry.mDownloader = new WWW(url);            
        }
        else {
            entry.mHTTPRequest = new HTTP.Request("GET", url);
            entry.mHTTPRequest.Send();
        }
        entry.mOriginalURL = originalURL;
        entry.CacheTTL = cacheTTL;
        entry.FromCache = fromCache;
        entry.StartCoroutine(entry.InternalWait(saveToCache));

        return entry;
    }

    protected IEnumerator InternalWait(bool saveToCache) {
        string error = null;

        if (FromCache) {
            yield return mDownloader;
            error = mDownloader.error;
        }
        else {
            // The request is polled once per frame. Any status other than 200 becomes the error
            // text, for example 404 becomes "404".
            while (!mHTTPRequest.isDone) {
                yield return null;
            }
            if (mHTTPRequest.exception != null) {
                error = mHTTPRequest.exception.ToString();
            }
            else if (mHTTPRequest.response.status != 200) {
                error = mHTTPRequest.response.status.ToString();                
            }
        }
        
        if (error != null) {
            if (Failed != null) {
                Failed(this, error);
            }
        }
        else {
            bool doCache = true;

            if (Succeeded != null) {
                doCache = Succeeded(this);
            }

            // Caching needs both the caller's request and no veto from Succeeded; cache loads are
            // created with saveToCache false, so they never rewrite themselves.
            if (saveToCache && doCache) {
                FDownloadManager.SaveToCache(
                    mOriginalURL, Bytes, CacheTTL);
            }            
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Stopping the coroutine first means neither event fires.
    /// </summary>
    public void Cancel() {
        StopAllCoroutines();
        Destroy(gameObject);
    }
}
