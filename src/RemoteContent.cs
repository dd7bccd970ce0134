/*
 * Downloads the content groups listed in a catalog stored under Resources, verifies each one by
 * size and SHA-256, caches it under the persistent data folder and loads it as an AssetBundle.
 * Callers ask for groups through RequestGroup, either directly or via LoadTexture, GetStreamPath,
 * RequestCore and RequestAll, and that call only queues ids. A hidden MonoBehaviour calls
 * ProcessQueue every frame, and each download runs as a coroutine wrapped by RunJob. RunJob
 * records success or failure in shared static state that HasPending, StatusMessage and
 * DrawLoadingScreen read. Public entry points call Initialize first, so the catalog is parsed
 * lazily on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One downloadable bundle as the catalog describes it; streamHashes runs parallel to streams,
/// index for index, and ValidateCatalog requires file to equal sha256 plus ".bundle".
/// </summary>
[Serializable]
public sealed class ContentGroup
{
    public string id;
    public string file;
    public string sha256;
    public long bytes;
    public string[] textures;
    public string[] streams;
    public string[] streamHashes;
}

/// <summary>
/// Parsed by JsonUtility, so field names must match the JSON keys; ValidateCatalog accepts only
/// schema 1 with an absolute https baseUrl.
/// </summary>
[Serializable]
public sealed class ContentCatalog
{
    public int schema;
    public string release;
    public string platform;
    public string baseUrl;
    public ContentGroup[] groups;
}

/// Downloads and verifies remote content groups and loads them as asset bundles.
public static class RemoteContent
{
    /// <summary>
    /// scheduled makes Initialize run once even when the catalog asset is missing; catalog then
    /// stays null and the class behaves as if every group were ready.
    /// </summary>
    static ContentCatalog catalog; static bool scheduled;
    static RemoteContentPump pump;
    /// <summary>
    /// Fraction 0 to 1 of the group currently downloading, written by DownloadGroup and drawn by
    /// the loading screen.
    /// </summary>
    static float downloadProgress;
    static readonly Dictionary<string, ContentGroup> groups = new Dictionary<string, ContentGroup>();
    /// <summary>
    /// Maps each texture or stream key to its owning group id, ignoring case to match the
    /// uniqueness check in ValidateCatalog.
    /// </summary>
    static readonly Dictionary<string, string> textureGroup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    static readonly Dictionary<string, string> streamGroup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    static readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
    static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Target paths already verified this session, so GetStreamPath and ExtractPackagedStream can
    /// skip rehashing them.
    /// </summary>
    static readonly HashSet<string> extracted = new HashSet<string>();
    /// <summary>
    /// Ids that are waiting or running; the queues below can hold stale ids, which ProcessQueue
    /// drops when they are no longer in this set.
    /// </summary>
    static readonly HashSet<string> queued = new HashSet<string>();
    /// <summary>
    /// Holds light requests (heavy == false); despite its name, ProcessQueue takes from this queue
    /// last.
    /// </summary>
    static readonly Queue<string> priority = new Queue<string>();
    static readonly Queue<string> queuedItems = new Queue<string>();
    /// <summary>
    /// Value of realtimeSinceStartup before which a failed group is not queued again.
    /// </summary>
    static readonly Dictionary<string, float> earliestRetry = new Dictionary<string, float>();
    static readonly Dictionary<string, List<Action>> loadCallbacks = new Dictionary<string, List<Action>>();
    /// <summary>
    /// Groups that a heavy request is waiting on; while this set is non-empty the loading screen
    /// shows.
    /// </summary>
    static readonly HashSet<string> wantedNow = new HashSet<string>();
    /// <summary>
    /// Hosts the download coroutines and polls the queue once per frame.
    /// </summary>
    public sealed class RemoteContentPump : MonoBehaviour { void Update() { RemoteContent.ProcessQueue(); } }

    public static bool IsReady { get { Initialize(); return catalog != null; } }
    public static string CacheFolder { get { return Path.Combine(Application.persistentDataPath, "RemoteContent"); } }
    public static bool HasPending { get { return wantedNow.Count > 0; } }
    public static string StatusMessage { get { return lastError; } }
    static string currentGroup; static string lastError;
    static void Initialize()
    {
        // scheduled is set before anything can fail, so a missing catalog asset is not looked up
        // again on later calls.
        if (scheduled) return; scheduled = true;
        TextAsset text = Resources.Load<TextAsset>("RemoteContent/catalog");
        if (text == null) return;
        catalog = JsonUtility.FromJson<ContentCatalog>(text.text); ValidateCatalog(catalog);
        // Dictionary.Add throws on a duplicate key; ValidateCatalog has already rejected duplicate
        // ids and keys by this point.
        foreach (ContentGroup g in catalog.groups)
        {
            groups.Add(g.id, g);
            foreach (string texture in g.textures) textureGroup.Add(texture, g.id);
            foreach (string stream in g.streams) streamGroup.Add(stream, g.id);
        }
        // The host object survives scene loads, so downloads keep running across them.
        GameObject host = new GameObject("RemoteContentDownloader"); UnityEngine.Object.DontDestroyOnLoad(host);
        pump = host.AddComponent<RemoteContentPump>();
    }

    public static void ValidateCatalog(ContentCatalog value)
    {
        Uri baseUri;
        // A relative or non-https baseUrl throws here, as do a missing groups array and any schema
        // other than 1.
        if (value == null || value.schema != 1 || value.groups == null || !Uri.TryCreate(value.baseUrl, UriKind.Absolute, out baseUri) || baseUri.Scheme != Uri.UriSchemeHttps) throw new InvalidDataException("Invalid content catalog");
        HashSet<string> groupIds = new HashSet<string>(); HashSet<string> paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (ContentGroup group in value.groups)
        {
            // Ids may contain only lowercase letters, digits and hyphens. sha256 must be 64
            // lowercase hex characters, the same form ComputeFileSha256 returns, and file must be
            // that hash plus ".bundle", so each cached object file is named by its content hash.
            if (!Regex.IsMatch(group.id ?? "", "\\A[a-z0-9-]+\\z") || !groupIds.Add(group.id) || group.bytes <= 0 || !Regex.IsMatch(group.sha256 ?? "", "\\A[0-9a-f]{64}\\z") || group.file != group.sha256 + ".bundle" || group.textures == null || group.streams == null || group.streamHashes == null || group.streamHashes.Length != group.streams.Length) throw new InvalidDataException("Invalid content group");
            // The "t/" and "s/" prefixes let a texture and a stream share a key. Any two textures,
            // or any two streams, across all groups must differ even when case is ignored.
            foreach (string texture in group.textures) { if (!IsSafeRelativePath(texture) || !paths.Add("t/" + texture)) throw new InvalidDataException("Invalid texture key"); }
            foreach (string stream in group.streams) { if (!IsSafeRelativePath(stream) || !paths.Add("s/" + stream)) throw new InvalidDataException("Invalid stream key"); }
            foreach (string hash in group.streamHashes) if (!Regex.IsMatch(hash ?? "", "\\A[0-9a-f]{64}\\z")) throw new InvalidDataException("Invalid stream hash");
        }
    }
    public static bool IsSafeRelativePath(string path)
    {
        // Paths are combined with cache folders later. "a/b.txt" passes; "../x", "a//b", "./a",
        // "/a", "C:x" and "a\b" fail.
        if (string.IsNullOrEmpty(path) || path.Contains("\\") || path.Contains(":") || path.StartsWith("/")) return false;
        return Array.TrueForAll(path.Split('/'), segment => segment.Length > 0 && segment != "." && segment != "..");
    }

    public static string ComputeFileSha256(string path)
    {
        // Returns lowercase hex with no separators, 64 characters, so the result compares with
        // catalog hashes using ==.
        using (SHA256 sha = SHA256.Create()) using (FileStream input = File.OpenRead(path)) return BitConverter.ToString(sha.ComputeHash(input)).Replace("-", "").ToLowerInvariant();
    }
    public static bool IsFileValid(string path, ContentGroup group)
    {
        // The length check runs first, so a short or oversized file is rejected without being
        // hashed.
        return File.Exists(path) && new FileInfo(path).Length == group.bytes && ComputeFileSha256(path) == group.sha256;
    }

    public static bool IsGroupReady(string id)
    {
        Initialize();
        // Also counts as ready when no catalog exists or the id is unknown, so callers never wait
        // on content that cannot be downloaded.
        return catalog == null || !groups.ContainsKey(id) || bundles.ContainsKey(id);
    }

    public static bool RequestGroup(string id, Action onLoaded = null, bool heavy = true)
    {
        Initialize();
        if (IsGroupReady(id)) return true;
        // A heavy request marks the id as blocking, which keeps HasPending true until the group
        // loads or the screen is closed.
        if (heavy) wantedNow.Add(id);
        if (onLoaded != null)
        {
            List<Action> callbacks; if (!loadCallbacks.TryGetValue(id, out callbacks)) loadCallbacks[id] = callbacks = new List<Action>();
            if (callbacks.Count == 0) callbacks.Add(onLoaded);
        }
        float blocked;
        // Within 30 seconds of a failure, the request returns false without queuing.
        if (earliestRetry.TryGetValue(id, out blocked) && Time.realtimeSinceStartup < blocked) return false;
        // queued removes duplicates, so a request repeated every frame enqueues its id only once.
        if (queued.Add(id)) { if (heavy) queuedItems.Enqueue(id); else priority.Enqueue(id); }
        return false;
    }

    public static bool RequestCore()
    {
        Initialize();
        // With no catalog there is nothing to download, so the core counts as loaded.
        if (catalog == null) return true;
        bool loaded = true;
        // All three groups are requested even after one returns false, so each of them gets
        // queued.
        foreach (string id in new[] { "world-ui", "world-stream", "legacy-world" })
            if (!RequestGroup(id, null, true)) loaded = false;
        return loaded;
    }

    public static Texture2D LoadTexture(string key)
    {
        Initialize(); key = AssetPathMapper.NormalizePath(key);
        // The value != null test uses Unity's object comparison, so a texture destroyed since it
        // was cached gets loaded again.
        Texture2D value; if (textures.TryGetValue(key, out value) && value != null) return value;
        string id; if (!textureGroup.TryGetValue(key, out id)) return null;
        // This is a light request: it returns null while the group downloads in the background,
        // and AssetLoader then falls back to Resources.
        if (!RequestGroup(id, null, false)) return null;
        value = bundles[id].LoadAsset<Texture2D>(key);
        if (value != null) textures[key] = value;
        return value;
    }

    public static string GetStreamPath(string path)
    {
        Initialize();
        if (!IsSafeRelativePath(path)) throw new InvalidDataException("Invalid streaming path");
        string direct = Path.Combine(Application.streamingAssetsPath, path);
        // A file shipped in streaming assets takes precedence. When the group is not ready, the
        // direct path is returned even if no file exists there, and this method does not request
        // the group.
        if (File.Exists(direct) || catalog == null) return direct;
        string id; if (!streamGroup.TryGetValue(path, out id) || !IsGroupReady(id)) return direct;
        // Extracted files sit under the bundle's hash, so a new hash for the group extracts into a
        // fresh folder. For example, "maps/a.bin" in a group with hash H goes to
        // CacheFolder/Extracted/H/maps/a.bin.
        string target = Path.Combine(Path.Combine(CacheFolder, "Extracted", groups[id].sha256), path);
        if (extracted.Contains(target) && File.Exists(target)) return target;
        // If streams[2] matches path (ignoring case), streamHashes[2] is the expected hash.
        string expected = groups[id].streamHashes[Array.FindIndex(groups[id].streams, s => string.Equals(s, path, StringComparison.OrdinalIgnoreCase))];
        if (File.Exists(target) && ComputeFileSha256(target) == expected) { extracted.Add(target); return target; }
        TextAsset asset = bundles[id].LoadAsset<TextAsset>("streams/" + path);
        if (asset == null) throw new InvalidDataException("Missing stream: " + path);
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        // Bytes go to a .tmp file first, so the target name appears only after every byte has been
        // written.
        byte[] bytes = asset.bytes; File.WriteAllBytes(target + ".tmp", bytes);
        // File.Move does not overwrite an existing file, so the old target has to be deleted
        // first.
        if (File.Exists(target)) File.Delete(target);
        File.Move(target + ".tmp", target);
        Resources.UnloadAsset(asset);
        // The written file is hashed again, so a failed write is reported instead of being
        // returned.
        if (ComputeFileSha256(target) != expected) throw new InvalidDataException("Stream extraction checksum failed");
        extracted.Add(target); return target;
    }

    public static string ExtractPackagedStream(string apkPath, string persistentRoot, string path)
    {
        if (!IsSafeRelativePath(path)) throw new InvalidDataException("Invalid packaged stream path");
        string target = Path.Combine(persistentRoot, "PackagedStreaming", "389", path);
        if (extracted.Contains(target) && File.Exists(target)) return target;
        // Reads the entry from the assets/ folder of the APK zip; this path does not use the
        // catalog.
        using (FileStream input = File.OpenRead(apkPath)) using (ZipArchive apk = new ZipArchive(input, ZipArchiveMode.Read))
        {
            ZipArchiveEntry entry = apk.GetEntry("assets/" + path);
            if (entry == null) throw new FileNotFoundException("Missing packaged streaming asset", path);
            byte[] bytes;
            using (Stream source = entry.Open()) using (MemoryStream copied = new MemoryStream()) { source.CopyTo(copied); bytes = copied.ToArray(); }
            string expected;
            using (SHA256 sha = SHA256.Create()) expected = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            // The target is rewritten only when it is missing or its size or hash differs from the
            // packaged bytes.
            if (!File.Exists(target) || new FileInfo(target).Length != bytes.Length || ComputeFileSha256(target) != expected)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target)); File.WriteAllBytes(target + ".tmp", bytes);
                if (File.Exists(target)) File.Delete(target); File.Move(target + ".tmp", target);
            }
        }
        extracted.Add(target); return target;
    }

    /// Starts at most one content group download at a time.
    public static void ProcessQueue()
    {
        Initialize();
        // currentGroup stays set while a job runs, until RunJob clears it.
        if (catalog == null || currentGroup != null) return;
        string id = null;
        // Requests that hold the loading screen go first.
        foreach (string candidate in wantedNow) if (queued.Contains(candidate)) { id = candidate; break; }
        // After wanted ids come the heavy queue and then the light queue; a dequeued id that is no
        // longer in queued is stale and is dropped.
        if (id == null) while (queuedItems.Count > 0) { string candidate = queuedItems.Dequeue(); if (queued.Contains(candidate)) { id = candidate; break; } }
        if (id == null) while (priority.Count > 0) { string candidate = priority.Dequeue(); if (queued.Contains(candidate)) { id = candidate; break; } }
        // An id picked from wantedNow stays in its queue and is dropped there later as stale, once
        // RunJob removes it from queued.
        if (id != null) { currentGroup = id; pump.StartCoroutine(RunJob(DownloadGroup(groups[id]), id)); }
    }

    static IEnumerator RunJob(IEnumerator job, string id)
    {
        Exception error = null;
        while (true)
        {
            bool more = false;
            try { more = job.MoveNext(); }
            catch (Exception e) { error = e; }
            if (error != null || !more) break;
            yield return job.Current;
        }
        IDisposable disposable = job as IDisposable;
        if (disposable != null) disposable.Dispose();
        // queued and currentGroup are cleared on both paths, so ProcessQueue can start the next
        // job.
        queued.Remove(id);
        currentGroup = null;
        if (error != null)
        {
            // The id stays in wantedNow, so the screen keeps showing lastError; RequestGroup
            // refuses it for 30 seconds unless the retry button clears the block.
            earliestRetry[id] = Time.realtimeSinceStartup + 30f;
            lastError = "Không tải được dữ liệu " + id + ". Kiểm tra mạng rồi thử lại.";
            Debug.LogWarning("RemoteContent " + id + ": " + error.Message);
        }
        else
        {
            wantedNow.Remove(id);
            earliestRetry.Remove(id);
            lastError = null;
            List<Action> callbacks;
            if (loadCallbacks.TryGetValue(id, out callbacks))
            {
                // The entry is removed before invoking, so each stored callback runs once.
                loadCallbacks.Remove(id);
                foreach (Action callback in callbacks) callback();
            }
        }
    }

    static IEnumerator DownloadGroup(ContentGroup g)
    {
        string objectDir = Path.Combine(CacheFolder, "Objects");
        Directory.CreateDirectory(objectDir);
        // Because the file is named by its content hash, an unchanged group is reused across
        // launches without downloading.
        string final = Path.Combine(objectDir, g.file);
        string part = final + ".part";
        if (!IsFileValid(final, g))
        {
            if (File.Exists(final)) File.Delete(final);
            // Only a server that ignores Range (status 200 on a resumed request) leads to another
            // attempt; other failures throw and leave the .part file for a later resume.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                long resume = File.Exists(part) ? new FileInfo(part).Length : 0;
                // A .part file at or beyond the expected size cannot be a valid prefix, so it is
                // discarded and the download starts from zero.
                if (resume >= g.bytes) { File.Delete(part); resume = 0; }
                using (UnityWebRequest req = new UnityWebRequest(CatalogBaseUrl + "/" + g.file, UnityWebRequest.kHttpVerbGET))
                {
                    // With removeFileOnAbort false, partial bytes stay on disk; the second
                    // argument makes the handler append when resuming.
                    req.downloadHandler = new DownloadHandlerFile(part, resume > 0) { removeFileOnAbort = false };
                    req.timeout = 60; req.redirectLimit = 0;
                    // Example: with 400 of 1000 bytes on disk this sends "bytes=400-", and the 206
                    // check below expects a Content-Range starting with "bytes 400-".
                    if (resume > 0) req.SetRequestHeader("Range", "bytes=" + resume + "-");
                    UnityWebRequestAsyncOperation op = req.SendWebRequest();
                    while (!op.isDone)
                    {
                        // With resume 400, 100 new bytes and 1000 expected, progress is 0.5.
                        downloadProgress = Mathf.Clamp01((resume + (float)req.downloadedBytes) / g.bytes);
                        // More bytes than the catalog size cannot match, so the request is
                        // aborted.
                        if (resume + (long)req.downloadedBytes > g.bytes) { req.Abort(); break; }
                        yield return null;
                    }
                    // A 200 response means the whole file was appended after the partial bytes, so
                    // the file is deleted and the next attempt starts over.
                    if (resume > 0 && req.responseCode == 200)
                    {
                        if (File.Exists(part)) File.Delete(part);
                        continue;
                    }
                    if (resume > 0 && req.responseCode == 206 && !(req.GetResponseHeader("Content-Range") ?? "").StartsWith("bytes " + resume + "-", StringComparison.Ordinal))
                    {
                        File.Delete(part);
                        throw new IOException("Invalid partial download");
                    }
                    if (req.result != UnityWebRequest.Result.Success) throw new IOException("HTTP " + req.responseCode + " " + req.error);
                    // A file with a wrong hash is deleted, so the next try does not resume from
                    // bad bytes.
                    if (!IsFileValid(part, g)) { File.Delete(part); throw new InvalidDataException("Content SHA-256 mismatch"); }
                    File.Move(part, final);
                    break;
                }
            }
        }
        // This point is also reached when all attempts run out without moving the file, and that
        // case throws here.
        if (!IsFileValid(final, g)) throw new InvalidDataException("Content file incomplete");
        AssetBundleCreateRequest bundle = AssetBundle.LoadFromFileAsync(final); yield return bundle;
        // A file that passes the hash check but does not load as a bundle is deleted, so the next
        // request downloads it again.
        if (bundle.assetBundle == null) { File.Delete(final); throw new InvalidDataException("Invalid AssetBundle"); }
        // Adding the bundle here is what makes IsGroupReady true for this id.
        bundles.Add(g.id, bundle.assetBundle);
    }

    /// <summary>
    /// Trailing slashes are trimmed so that joining with "/" gives exactly one separator.
    /// </summary>
    static string CatalogBaseUrl { get { return catalog.baseUrl.TrimEnd('/'); } }

    public static bool DrawLoadingScreen()
    {
        if (!HasPending) return false;
        // GUI state is saved here and restored in finally, so the overlay's changes do not leak
        // into other OnGUI code, even if drawing throws.
        Matrix4x4 m = GUI.matrix; Color color = GUI.color; Color bg = GUI.backgroundColor;
        Color content = GUI.contentColor; int depth = GUI.depth; bool enabled = GUI.enabled;
        try
        {
            GUI.matrix = Matrix4x4.identity; Color white = Color.white;
            GUI.contentColor = white; GUI.backgroundColor = white;
            GUI.color = white;
            GUI.enabled = true; GUI.depth = -1000;
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.blackTexture);
            // Layout uses a 680 by 380 canvas, scaled uniformly and centred. On a 1360 by 1080
            // screen the scale is min(2, 2.84) = 2, and the canvas is shifted down (1080 - 760) /
            // 2 = 160 pixels.
            float scale = Mathf.Min(Screen.width / 680f, Screen.height / 380f);
            GUI.matrix = Matrix4x4.TRS(new Vector3((Screen.width - 680 * scale) / 2f, (Screen.height - 380 * scale) / 2f, 0), Quaternion.identity, new Vector3(scale, scale, 1));
            GUI.color = new Color(.045f, .12f, .14f); GUI.DrawTexture(new Rect(20, 30, 640, 320), Texture2D.whiteTexture);
            GUI.color = white;
            GUIStyle style = new GUIStyle { font = FontManager.GetUiFont(false), fontSize = 21, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            style.normal.textColor = Color.white;
            GUI.Label(new Rect(40, 48, 600, 40), lastError == null ? "ĐANG TẢI DỮ LIỆU" : "KHÔNG THỂ TẢI DỮ LIỆU", style);
            style.fontSize = 18;
            GUI.Label(new Rect(50, 100, 580, 80), lastError ?? "Đang chuẩn bị dữ liệu…\nChỉ tải một lần, sau đó dùng dữ liệu đã lưu.", style);
            GUI.color = new Color(.12f, .24f, .26f); GUI.DrawTexture(new Rect(60, 196, 560, 18), Texture2D.whiteTexture);
            GUI.color = lastError == null ? new Color(.15f, .85f, .77f) : new Color(.9f, .25f, .2f);
            GUI.DrawTexture(new Rect(60, 196, 560 * Mathf.Clamp01(downloadProgress), 18), Texture2D.whiteTexture);
            GUI.color = white;
            GUI.Label(new Rect(60, 220, 560, 30), lastError == null ? Mathf.RoundToInt(downloadProgress * 100) + "%" : "Kiểm tra kết nối mạng rồi thử lại.", style);
            GUIStyle button = new GUIStyle(GUI.skin.button) { font = style.font, fontSize = 19 };
            // This button appears only after a failure. It clears each wanted group's retry block
            // and queues the group again, working on a copy because RequestGroup adds to
            // wantedNow.
            if (lastError != null && GUI.Button(new Rect(175, 267, 155, 48), "Thử lại", button))
            {
                lastError = null;
                foreach (string id in new List<string>(wantedNow)) { earliestRetry.Remove(id); RequestGroup(id, null, true); }
            }
            // Closing clears wantedNow, so HasPending becomes false and the overlay stops; queued
            // downloads still run, but pending callbacks are dropped.
            if (GUI.Button(new Rect(lastError == null ? 230 : 350, 267, lastError == null ? 220 : 155, 48), "Đóng màn hình tải", button))
                { wantedNow.Clear(); loadCallbacks.Clear(); lastError = null; }
            // true tells the caller that the overlay was drawn this frame.
            return true;
        }
        finally
        {
            GUI.matrix = m; GUI.color = color; GUI.backgroundColor = bg;
            GUI.contentColor = content; GUI.depth = depth; GUI.enabled = enabled;
        }
    }

    public static void RequestAll()
    {
        Initialize();
        if (catalog == null) return;
        foreach (ContentGroup g in catalog.groups)
            RequestGroup(g.id, null, false);
    }

    public static string ProgressText { get { Initialize(); return catalog == null ? "" : bundles.Count + " / " + groups.Count + " nhóm dữ liệu"; } }
    /// <summary>
    /// Without a catalog, everything counts as complete.
    /// </summary>
    public static bool IsComplete { get { Initialize(); return catalog == null || bundles.Count == groups.Count; } }
}
