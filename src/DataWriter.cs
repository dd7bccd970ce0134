/// <summary>
/// Builds an outgoing byte buffer by forwarding typed writes to one ByteWriter. ToBytes returns
/// what has been written so far, and Clear passes the call on to the writer's Release.
/// </summary>
public class DataWriter {
    private ByteWriter writer = new ByteWriter();

    public void WriteInt16(short n) {
        this.writer.WriteShort(n);
    }

    public void WriteInt32(int n) {
        this.writer.WriteInt(n);
    }

    public void WriteBytes(sbyte[] array) {
        this.writer.WriteSBytes(array);
    }

    public sbyte[] ToBytes() {
        return this.writer.ToArray();
    }

    public void Clear() {
        this.writer.Release();
    }

    public void WriteSByte(sbyte b) {
        this.writer.WriteSByteValue(b);
    }

    public void WriteString(string text) {
        this.writer.WriteUtf8String(text);
    }

    public void WriteBoolean(bool b) {
        this.writer.WriteBool(b);
    }
}
