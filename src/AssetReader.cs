/// <summary>
/// Wraps a ByteReader over asset bytes and forwards typed reads to it. The bytes come either from a
/// Unity TextAsset loaded by path and converted to signed bytes, or from an array passed in
/// directly. Open and CompleteLoad both go through TryCreate, which turns any exception into null,
/// so callers must check for null. CompleteLoad acts only when loadState is 2; it then builds
/// Instance from pendingPath and sets loadState back to 0.
/// </summary>
public class AssetReader {
    public ByteReader Reader;
    public static AssetReader Instance;
    private static int loadState = 0;
    private static string pendingPath;

    public AssetReader(string path) {
        // A missing asset or an object of another type ends in an exception here, and TryCreate
        // turns that into null.
        UnityEngine.TextAsset textAsset =
            (UnityEngine.TextAsset)AssetLoader.Load(path, typeof(UnityEngine.TextAsset));
        this.Reader = new ByteReader(SByteConversion.ToSBytes(textAsset.bytes));
    }

    public AssetReader(sbyte[] data) {
        this.Reader = new ByteReader(data);
    }

    public static void CompleteLoad() {
        if (loadState == 2) {
            // loadState is 1 while the instance is being built and 0 afterwards, so a repeated
            // call during or after loading does nothing.
            loadState = 1;
            AssetReader.Instance = AssetReader.TryCreate(pendingPath);
            loadState = 0;
        }
    }

    public static AssetReader Open(string str) {
        return AssetReader.TryCreate(str);
    }

    private static AssetReader TryCreate(string text) {
        try {
            return new AssetReader(text);
        } catch (global::System.Exception) {
            return null;
        }
    }

    public short ReadInt16() {
        return this.Reader.ReadShort();
    }

    public int ReadInt32() {
        return this.Reader.ReadInt();
    }

    public int ReadInt() {
        return this.Reader.ReadByte();
    }

    public void ReadBytes(ref sbyte[] array) {
        this.Reader.ReadBytesInto(ref array);
    }

    public void Skip() {
        this.Reader.Release();
    }

    public void SkipPadding() {
        this.Reader.Release();
    }

    public string ReadString() {
        return this.Reader.ReadText();
    }

    public sbyte ReadSByte() {
        return this.Reader.ReadSByteAlias();
    }

    public long ReadInt64() {
        return this.Reader.ReadLong();
    }

    public bool ReadBoolean() {
        return this.Reader.ReadFlag();
    }

    /// <summary>
    /// Reads a signed byte and reinterprets it as unsigned, so -1 becomes 255 and the result always
    /// lies in 0..255.
    /// </summary>
    public int ReadByte() {
        return (int)((byte)this.Reader.ReadSByteAlias());
    }

    public int ReadCount() {
        return this.Reader.ReadUShort();
    }

    public void ReadBytes2(ref sbyte[] array) {
        this.Reader.ReadBytesInto(ref array);
    }

    public int RemainingBytes() {
        return this.Reader.Remaining();
    }
}
