/*
 * Keeps a disk cache of downloads keyed by original URL. An XML database lists the entries, and
 * each points to a GUID-named file under the persistent data path. Init sets both paths, loads the
 * database while pruning bad or expired entries, and writes it back, so it must run before any
 * other call. DownloadURL serves a valid cached copy through a file URL or starts a network
 * download. A successful download reaches SaveToCache, which writes the bytes, adds or refreshes
 * the entry and rewrites the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;


/// <summary>
/// One cached download; its timestamps are stored in XML as UTC file-time ticks.
/// </summary>
public class FDownloadCacheEntry {
    public string OriginalURL;
    public string Filename;
    public DateTime LastAccess;
    public DateTime Created;
    /// <summary>
    /// Lifetime in seconds, counted from Created; a negative value never expires.
    /// </summary>
    public float TTL = -1.0f;

    public string FullFilename {
        get { return FDownloadManager.CacheDirectory + Filename; }
    }

    public static FDownloadCacheEntry CreateFromXml(
        XmlElement root) {
        
        var entry = new FDownloadCacheEntry();

        bool success = entry.LoadFromXml(root);
        if (!success) {
            return null;
        }

        return entry;
    }

    /// <summary>
    /// Returns false for a missing filename, a file absent from disk, a missing URL or an
    /// unparsable timestamp. The file check comes first, so a missing file is logged even when the
    /// URL is empty. A missing TTL becomes -1.
    /// </summary>
    public bool LoadFromXml(XmlElement root) {
        Filename = root.GetAttribute("Filename");
        if (string.IsNullOrEmpty(Filename)) {
            return false;
        }

        OriginalURL = root.GetAttribute("OriginalURL");
        if (!File.Exists(FullFilename)) {
            Debug.LogError(
                "File '" + Filename
                + "' in download cache db for '"
                + OriginalURL
                + "' but was not found, purging from db");
            return false;
        }

        if (string.IsNullOrEmpty(OriginalURL)) {
            return false;
        }


        long ticks;
        if (!Int64.TryParse(root.GetAttribute("LastAccess"), out ticks)) {
            return false;
        }
        // FromFileTimeUtc inverts the ToFileTimeUtc used in WriteToXml, so times round-trip
        // exactly.
        LastAccess = DateTime.FromFileTimeUtc(ticks);

        if (!Int64.TryParse(root.GetAttribute("Created"), out ticks)) {
            return false;
        }
        Created = DateTime.FromFileTimeUtc(ticks);

        TTL = FParse.ParseLong(root.GetAttribute("TTL"), -1);

        return true;
    }

    public void WriteToXml(XmlElement node) {
        node.SetAttribute("OriginalURL", OriginalURL);
        node.SetAttribute("Filename", Filename);
        node.SetAttribute(
            "LastAccess", LastAccess.ToFileTimeUtc().ToString());
        node.SetAttribute(
            "Created", Created.ToFileTimeUtc().ToString());
        // "R" writes a float that parses back to the same value.
        node.SetAttribute("TTL", TTL.ToString("R"));
    }

    /// <summary>
    /// Measured from Created, not LastAccess. For example, TTL 3600 with Created two hours ago
    /// gives elapsed 7200 &gt; 3600, so the entry is expired.
    /// </summary>
    public bool IsExpired {
        get {
            if (TTL < 0.0f) {
                return false;
            }

            DateTime now = DateTime.UtcNow;

            double elapsed = (now - Created).TotalSeconds;

            if (elapsed > TTL) {
                return true;
            }


            return false;
        }
    }

    /// <summary>
    /// Also rechecks the file, since it can vanish after the database was loaded.
    /// </summary>
    public bool IsValid {
        get {
            if (IsExpired) { 
                return false;
            }

            if (!File.Exists(FullFilename)) {
                return false;
            }

            return true;
        }
    }
};


public class FDownloadManager {
    protected static string mFilename;
    protected static string mCacheDirectory;

    /// <summary>
    /// Exactly one entry per original URL.
    /// </summary>
    protected static Dictionary<string, FDownloadCacheEntry> mCacheEntries
        = new Dictionary<string, FDownloadCacheEntry>();

    public static string CacheDirectory {
        get { return mCacheDirectory; }
    }

    public static void Init() {
        // A failure to create the directory is only logged; later writes into it then fail and are
        // logged in SaveToCache.
        mCacheDirectory = FUtil.PersistentDataPath + "/DownloadCache/";
        try {
            Directory.CreateDirectory(mCacheDirectory);
        }
        catch (Exception ex) {
            Debug.LogError("could not create cache directory: " + ex);
        }
        mFilename = FUtil.PersistentDataPath + "/DownloadCache.xml";

        // Writing straight after reading persists the entries dropped during loading.
        ReadCacheDB();
        WriteCacheDB();
    }

    public static void ReadCacheDB() {
        mCacheEntries.Clear();

        XmlDocument xmlDoc = new XmlDocument();
        // A null resolver stops the loader fetching external resources referenced by the file.
        xmlDoc.XmlResolver = null;
        try {
            xmlDoc.Load(mFilename);
            XmlElement root = xmlDoc.DocumentElement;
            if (root != null) {
                LoadCacheDBXml(root);
            }
        }
        catch (FileNotFoundException) {
        }
        catch (Exception ex) {
            Debug.LogError(
                "Failed to load/parse download cache db: " + ex);
        }
    }

    public static bool LoadCacheDBXml(XmlElement root) {
        foreach (XmlNode node in root.ChildNodes) {
            if (node.NodeType != XmlNodeType.Element) {
                continue;
            }

            FDownloadCacheEntry entry
                = FDownloadCacheEntry.CreateFromXml(node as XmlElement);
            if (entry != null) {
                bool valid = true;

                // An expired entry has its file deleted and is dropped; if the delete fails, the
                // entry is kept. A duplicate URL makes Add throw, which the ReadCacheDB catch
                // logs, ending the load there.
                if (entry.IsExpired) {
                    try {
                        File.Delete(entry.FullFilename);
                        valid = false;
                    }
                    catch (Exception e) {
                        Debug.Log(
                            "could not delete " + entry.FullFilename
                            + " from cache: " + e);
                    }
                }

                if (valid) {
                    mCacheEntries.Add(entry.OriginalURL, entry);
                }
            }
              
        }
        
        return true;
    }

    public static void WriteCacheDB() {

        // The file is rebuilt from scratch each time; an exception from Save reaches the caller,
        // including Init and SaveToCache.
        XmlDocument xmlDoc = new XmlDocument();

        XmlDeclaration declaration = xmlDoc.CreateXmlDeclaration(
            "1.0", null, null);
        xmlDoc.AppendChild(declaration);

        XmlElement root = xmlDoc.CreateElement("DownloadCache");
        xmlDoc.AppendChild(root);

        foreach (var kvp in mCacheEntries) {
            XmlElement entry = xmlDoc.CreateElement("Entry");
            kvp.Value.WriteToXml(entry);
            root.AppendChild(entry);
        }

        xmlDoc.Save(mFilename);
    }

    public static FDownloadCacheEntry GetCacheEntry(string url) {
        FDownloadCacheEntry entry;
        if (mCacheEntries.TryGetValue(url, out entry)) {
            return entry;
        }

        return null;
    }

    /// <summary>
    /// The database file is not rewritten here, so the removal persists only after the next
    /// WriteCacheDB.
    /// </summary>
    public static void RemoveCacheEntry(string url) {
        FDownloadCacheEntry entry;
        if (mCacheEntries.TryGetValue(url, out entry)) {
            mCacheEntries.Remove(url);
            if (File.Exists(entry.FullFilename)) {
                File.Delete(entry.FullFilename);
            }
        }
    }

    public static bool IsInCache(string url) {
        return mCacheEntries.ContainsKey(url);
    }

    /// <summary>
    /// A hit keeps the original URL on the entry, with saveToCache false and fromCache true. A
    /// miss, or an expired or vanished cache file, downloads from the network with the caller's
    /// caching settings; the stale entry is left in place.
    /// </summary>
    public static FDownloadEntry DownloadURL(
        string url, bool saveToCache, bool loadFromCache,
        float cacheTTL) {

        if (loadFromCache) {
            var cachedEntry = GetCacheEntry(url);
            if (cachedEntry != null && cachedEntry.IsValid) {
                return FDownloadEntry.Create(
                    "file://" + cachedEntry.FullFilename, url, false, 0.0f, true);
            }
        }

        return FDownloadEntry.Create(
            url, url, saveToCache, cacheTTL, false);
    }

    /// <summary>
    /// An existing entry's file is overwritten in place; otherwise a new GUID name is used. If the
    /// write fails, the entry and database stay unchanged. Created is reset, so the TTL counts from
    /// the latest save.
    /// </summary>
    public static void SaveToCache(
        string originalURL, byte[] bytes, float cacheTTL) {

        FDownloadCacheEntry cacheEntry = GetCacheEntry(originalURL);
        string targetFilename;
        if (cacheEntry != null) {
            targetFilename = cacheEntry.Filename;
        }
        else {
            targetFilename = System.Guid.NewGuid().ToString();
        }

        string targetFullFilename = CacheDirectory + targetFilename;

        try {
            using (var fs = new FileStream(
                targetFullFilename, FileMode.Create, FileAccess.Write)) {
                fs.Write(bytes, 0, bytes.Length);
            }
        }
        catch (Exception ex) {
            Debug.LogError(
                "could not save cache file for: " + originalURL
                + " (" + ex + ")");
            return;
        }

        if (cacheEntry == null) {
            cacheEntry = new FDownloadCacheEntry();
            cacheEntry.Filename = targetFilename;
            cacheEntry.OriginalURL = originalURL;
            mCacheEntries.Add(originalURL, cacheEntry);
        }

        cacheEntry.Created = DateTime.UtcNow;
        cacheEntry.TTL = cacheTTL;
        cacheEntry.LastAccess = DateTime.Now;

        WriteCacheDB();
    }
}
