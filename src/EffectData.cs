/*
 * Loads a sprite effect from binary data and draws its frames from a shared Texture. Load and
 * LoadLegacy open a file and hand its reader to Read or ReadLegacy. Those fill three tables in
 * order: Parts (records found by their Metric0 id), Frames (each a list of placed parts) and
 * Sequence. Read also measures frame 0 into Width and Height. Render walks one frame's entries,
 * finds each part with FindPart and draws it, so Texture must be set and a read must have filled
 * Frames first.
 */
using System;
using UnityEngine;

public class EffectData {
    public Texture2 Texture;

    /// <summary>
    /// Linear search that returns the first part whose Metric0 equals id, or null when none
    /// matches.
    /// </summary>
    public MetricBlock FindPart(sbyte id) {
        for (int i = 0; i < Parts.Length; i++) {
            if (Parts[i].Metric0 == id) {
                return Parts[i];
            }
        }
        return null;
    }

    public MetricBlock[] Parts;

    public FrameTable[] Frames;

    public short[] Sequence;

    public int BoundsX;

    public int Width;

    public int Height;

    /// <summary>
    /// If opening the file throws, this returns without touching any field, so earlier data stays.
    /// </summary>
    public void LoadLegacy(string path) {
        AssetReader asset = null;
        try {
            asset = ResourceLoader.LoadFile(path);
        } catch (Exception) {
            return;
        }
        ReadLegacy(asset.Reader);
    }

    /// <summary>
    /// Same layout as Read, except the four part metrics are unsigned bytes (0..255) and no bounds
    /// are measured. A failed read is caught and logged, leaving tables already assigned, possibly
    /// part-filled.
    /// </summary>
    public void ReadLegacy(ByteReader reader) {
        try {
            sbyte partCount = reader.ReadSByteAlias();
            Parts = new MetricBlock[partCount];
            short frameCount;
            for (int i = 0; i < partCount; i++) {
                Parts[i] = new MetricBlock();
                Parts[i].Metric0 = reader.ReadSByteAlias();
                Parts[i].Metric3 = reader.ReadByte();
                Parts[i].Metric4 = reader.ReadByte();
                Parts[i].Metric5 = reader.ReadByte();
                Parts[i].Metric6 = reader.ReadByte();
            }
            frameCount = reader.ReadShort();
            Frames = new FrameTable[frameCount];
            for (int i = 0; i < Frames.Length; i++) {
                Frames[i] = new FrameTable();
                sbyte entryCount = reader.ReadSByteAlias();
                Frames[i].frameIndexes = new short[entryCount];
                Frames[i].frameDurations = new short[entryCount];
                Frames[i].frameData = new sbyte[entryCount];
                for (int j = 0; j < entryCount; j++) {
                    Frames[i].frameIndexes[j] = reader.ReadShort();
                    Frames[i].frameDurations[j] = reader.ReadShort();
                    Frames[i].frameData[j] = reader.ReadSByteAlias();
                }
            }
            Sequence = new short[reader.ReadShort()];
            for (int i = 0; i < Sequence.Length; i++) {
                Sequence[i] = reader.ReadShort();
            }
        } catch (Exception) {
            GameUtil.Log("1");
        }
    }

    public void Load(string path) {
        AssetReader asset = null;
        try {
            asset = ResourceLoader.LoadFile(path);
        } catch (Exception) {
            return;
        }
        Read(asset.Reader);
    }

    /// <summary>
    /// Layout: a signed-byte part count with five signed bytes per part; a short frame count, then
    /// per frame a signed-byte entry count with short, short, signed byte per entry; a short
    /// sequence length and that many shorts. Errors are caught and logged, so truncated data leaves
    /// later tables unset or partial.
    /// </summary>
    public void Read(ByteReader reader) {
        // Bounds start at zero, so the origin always lies inside the measured box.
        int minX = 0;
        int minY = 0;
        int maxX = 0;
        int maxY = 0;
        try {
            sbyte partCount = reader.ReadSByteAlias();
            Parts = new MetricBlock[partCount];
            short frameCount, sequenceLength;
            for (int i = 0; i < partCount; i++) {
                Parts[i] = new MetricBlock();
                Parts[i].Metric0 = reader.ReadSByteAlias();
                Parts[i].Metric3 = reader.ReadSByteAlias();
                Parts[i].Metric4 = reader.ReadSByteAlias();
                Parts[i].Metric5 = reader.ReadSByteAlias();
                Parts[i].Metric6 = reader.ReadSByteAlias();
            }
            frameCount = reader.ReadShort();
            Frames = new FrameTable[frameCount];
            for (int i = 0; i < frameCount; i++) {
                Frames[i] = new FrameTable();
                sbyte entryCount = reader.ReadSByteAlias();
                Frames[i].frameIndexes = new short[entryCount];
                Frames[i].frameDurations = new short[entryCount];
                Frames[i].frameData = new sbyte[entryCount];
                for (int j = 0; j < entryCount; j++) {
                    Frames[i].frameIndexes[j] = reader.ReadShort();
                    Frames[i].frameDurations[j] = reader.ReadShort();
                    Frames[i].frameData[j] = reader.ReadSByteAlias();
                    // Only frame 0 feeds Width and Height, and its parts are looked up by using
                    // frameData as an index into Parts. Example: one entry at (-10, -4) whose part
                    // has Metric5 20 and Metric6 8 gives minX -10, maxX 10, minY -4, maxY 4, so
                    // Width 20 and Height 8.
                    if (i == 0) {
                        if (minX > Frames[i].frameIndexes[j]) {
                            minX = Frames[i].frameIndexes[j];
                        }
                        if (minY > Frames[i].frameDurations[j]) {
                            minY = Frames[i].frameDurations[j];
                        }
                        if (maxX < Frames[i].frameIndexes[j] + Parts[(int)Frames[i].frameData[j]].Metric5) {
                            maxX = Frames[i].frameIndexes[j] + Parts[(int)Frames[i].frameData[j]].Metric5;
                        }
                        if (maxY < Frames[i].frameDurations[j] + Parts[(int)Frames[i].frameData[j]].Metric6) {
                            maxY = Frames[i].frameDurations[j] + Parts[(int)Frames[i].frameData[j]].Metric6;
                        }
                        Width = maxX - minX;
                        Height = maxY - minY;
                    }
                }
            }
            sequenceLength = reader.ReadShort();
            Sequence = new short[sequenceLength];
            for (int i = 0; i < sequenceLength; i++) {
                Sequence[i] = reader.ReadShort();
            }
        } catch (Exception ex) {
            Logger.LogDebug("LOI TAI readData cua EffectDAta" + ex.ToString());
        }
    }

    /// <summary>
    /// Wraps a raw signed-byte buffer in a ByteReader and parses it with the same layout.
    /// </summary>
    public void Read(sbyte[] data) {
        ByteReader reader = new ByteReader(data);
        Read(reader);
    }

    /// <summary>
    /// frameIndex must be a valid Frames index, since that lookup sits outside the try. Each
    /// entry's draw is inside it, so a missing part (FindPart returning null) only skips that
    /// entry.
    /// </summary>
    public void Render(GuiPainter painter, int frameIndex, int x, int y, int direction, int flags) {
        if (Frames == null || Frames.Length == 0) {
            return;
        }
        FrameTable frame = Frames[frameIndex];
        for (int i = 0; i < frame.frameIndexes.Length; i++) {
            MetricBlock part = FindPart(frame.frameData[i]);
            try {
                // Direction 0 adds the x offset. Directions 1 and 2 subtract it, mirroring the
                // layout around x, and pass 2 or 7 with middle-right anchoring. Any other
                // direction draws nothing.
                if (direction == 0) {
                    painter.DrawIcon(Texture, part.Metric3, part.Metric4, part.Metric5, part.Metric6, 0, x + frame.frameIndexes[i], y + frame.frameDurations[i], 0, false);
                }
                if (direction == 1) {
                    painter.DrawIcon(Texture, part.Metric3, part.Metric4, part.Metric5, part.Metric6, 2, x - frame.frameIndexes[i], y + frame.frameDurations[i], GuiPainter.AlignMiddle | GuiPainter.AlignRight, false);
                }
                if (direction == 2) {
                    painter.DrawIcon(Texture, part.Metric3, part.Metric4, part.Metric5, part.Metric6, 7, x - frame.frameIndexes[i], y + frame.frameDurations[i], GuiPainter.AlignMiddle | GuiPainter.AlignRight, false);
                }
            } catch (Exception) {
            }
        }
    }
}
