/*
 * Loads data files by bare name from a primary folder, then a fallback folder, each under the
 * current name and then under the older name from MapLegacyKey. Bytes found anywhere but the
 * primary path are also copied there. I/O and access failures give null or are ignored.
 */
using System.IO;

public static class GameDataFiles
{
    /// <summary>
    /// Four older names map to current ones; any other key, null included, comes back unchanged, so
    /// callers compare result to input.
    /// </summary>
    public static string MapLegacyKey(string key)
    {
        switch (key)
        {
            case "ptdcUser":
                return "armyUser";
            case "ptdcPass":
                return "armyPass";
            case "PTDCIPlink":
                return "ARMYIPlink";
            case "ptdcServerListV1":
                return "armyServerListV1";
            default:
                return key;
        }
    }

    /// <summary>
    /// Goes two levels up from path; a missing parent or grandparent gives null.
    /// </summary>
    public static string GetDataFolder(string path)
    {
        System.IO.DirectoryInfo parent = System.IO.Directory.GetParent(path);
        System.IO.DirectoryInfo grandParent = parent == null ? null : parent.Parent;
        return grandParent == null ? null : System.IO.Path.Combine(grandParent.FullName, "Zallario", "MobiArmy381");
    }

    public static byte[] LoadOrCopyFile(string folder, string fileName, string fallbackFolder)
    {
        // Only a bare file name passes: a directory part or a dot entry would point outside
        // folder.
        if (string.IsNullOrEmpty(fileName) || fileName != System.IO.Path.GetFileName(fileName) || fileName == "." || fileName == "..")
        {
            return null;
        }

        string targetPath = System.IO.Path.Combine(folder, fileName);
        byte[] data = ReadBytesOrNull(targetPath);
        if (data != null)
        {
            return data;
        }

        string legacyName = MapLegacyKey(fileName);
        if (legacyName != fileName)
        {
            data = ReadBytesOrNull(System.IO.Path.Combine(folder, legacyName));
        }

        if (data == null && !string.IsNullOrEmpty(fallbackFolder))
        {
            data = ReadBytesOrNull(System.IO.Path.Combine(fallbackFolder, fileName));
            if (data == null && legacyName != fileName)
            {
                data = ReadBytesOrNull(System.IO.Path.Combine(fallbackFolder, legacyName));
            }
        }

        if (data == null)
        {
            return null;
        }

        try
        {
            System.IO.Directory.CreateDirectory(folder);
            // CreateNew never overwrites, so if the file exists by now the IOException is
            // swallowed and the bytes already read are still returned.
            using (System.IO.FileStream stream = new System.IO.FileStream(targetPath, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write))
            {
                stream.Write(data, 0, data.Length);
            }
        }
        catch (System.IO.IOException)
        {
        }
        catch (System.UnauthorizedAccessException)
        {
        }

        return data;
    }

    private static byte[] ReadBytesOrNull(string path)
    {
        try
        {
            // A missing file or directory raises an IOException subtype, so absence and
            // unreadability both give null.
            return System.IO.File.ReadAllBytes(path);
        }
        catch (System.IO.IOException)
        {
            return null;
        }
        catch (System.UnauthorizedAccessException)
        {
            return null;
        }
    }
}
