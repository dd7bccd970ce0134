/*
 * Checks a client update manifest before an update is offered, then verifies the downloaded file.
 * The manifest holds one release record per platform. IsValidRelease accepts a release only if it
 * is enabled, newer than the running version, within its length and range limits and served over
 * HTTPS; unless integrity checks are skipped, it also needs a positive size and a 64-character hex
 * SHA-256. RequiresUpdate decides whether the update is forced, and VerifyDownload checks the
 * saved file against the size and the hash.
 */
using System;
using System.Security.Cryptography;
using UnityEngine.Serialization;

[Serializable]
public sealed class ClientUpdateManifest
{
    public int schemaVersion;
    /// <summary>
    /// Lets data saved under the old field name "pc" load into this field; the "ios" attribute
    /// below works the same way.
    /// </summary>
    [FormerlySerializedAs("pc")]
    public ClientUpdateRelease PcRelease;
    public ClientUpdateRelease android;
    [FormerlySerializedAs("ios")]
    public ClientUpdateRelease IosRelease;
}

[Serializable]
public sealed class ClientUpdateRelease
{
    public bool enabled;
    public bool required;
    public int versionCode;
    public int minimumVersionCode;
    public string version;
    public string notes;
    public string url;
    public string sha256;
    public long size;
}

public static class ClientUpdateValidator
{
    /// <summary>
    /// Only absolute https URLs that have a host and no user-name or password part pass.
    /// </summary>
    public static bool IsValidHttpsUrl(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u))
        {
            return false;
        }
        return u.Scheme == Uri.UriSchemeHttps && string.IsNullOrEmpty(u.UserInfo) && !string.IsNullOrEmpty(u.Host);
    }

    public static bool IsValidRelease(ClientUpdateRelease release, int currentVersionCode, bool skipIntegrity)
    {
        // minimumVersionCode must lie between 0 and versionCode. With a current code of 5, a
        // versionCode of 5 is rejected and 6 passes this test.
        if (release == null || !release.enabled || release.versionCode <= currentVersionCode || release.minimumVersionCode < 0 || release.minimumVersionCode > release.versionCode
            || string.IsNullOrWhiteSpace(release.version) || release.version.Length > 40 || release.notes != null && release.notes.Length > 1000 || !IsValidHttpsUrl(release.url))
        {
            return false;
        }
        if (skipIntegrity)
        {
            return true;
        }
        // The size must be positive and fit in a 32-bit signed int.
        if (release.size <= 0 || release.size > 2147483647L || release.sha256 == null || release.sha256.Length != 64)
        {
            return false;
        }
        foreach (char ch in release.sha256)
        {
            if (!(ch >= '0' && ch <= '9') && !(ch >= 'a' && ch <= 'f') && !(ch >= 'A' && ch <= 'F'))
            {
                return false;
            }
        }
        return true;
    }

    public static bool RequiresUpdate(ClientUpdateRelease release, int currentVersionCode)
    {
        // Forced when the release is flagged as required, or when the running code is below the
        // minimum, e.g. current 5 with minimum 7.
        return release.required || currentVersionCode < release.minimumVersionCode;
    }

    public static bool VerifyDownload(string path, ClientUpdateRelease release)
    {
        // The size check runs first, so a file of the wrong length is rejected without hashing it.
        if (!System.IO.File.Exists(path) || new System.IO.FileInfo(path).Length != release.size)
        {
            return false;
        }
        using (System.IO.FileStream stream = System.IO.File.OpenRead(path))
        using (SHA256 sha = SHA256.Create())
        {
            // BitConverter gives upper-case byte pairs joined by dashes; removing the dashes and
            // comparing without case lets a lower-case manifest hash match.
            string actual = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            return string.Equals(actual, release.sha256, StringComparison.OrdinalIgnoreCase);
        }
    }
}
