/// <summary>
/// Converts arrays element by element between signed bytes, unsigned bytes and chars with plain
/// casts. In the default unchecked context, byte 200 becomes sbyte -56, and sbyte -1 becomes byte
/// 255 or char U+FFFF.
/// </summary>
public class SByteConversion
{
    public static sbyte[] ToSBytes(byte[] source)
    {
        sbyte[] result = new sbyte[source.Length];
        for (int i = 0; i < result.Length; i++)
            result[i] = (sbyte)source[i];
        return result;
    }
    public static byte[] ToBytes(sbyte[] source)
    {
        byte[] result = new byte[source.Length];
        for (int i = 0; i < result.Length; i++)
            result[i] = (byte)source[i];
        return result;
    }
    public static char[] ToChars(sbyte[] source)
    {
        char[] result = new char[source.Length];
        for (int i = 0; i < result.Length; i++)
            result[i] = (char)source[i];
        return result;
    }
}
