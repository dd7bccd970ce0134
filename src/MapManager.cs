/*
 * Loads, draws and edits the battle map. ReadMapData fills MapFiles from a server message.
 * SelectMap then resets state and handles the entry in one of two ways. A classic entry is parsed
 * into territories, and each missing land image is requested; the load finishes once SetLandImage
 * has received them all. An 8-byte marker entry, started through RequestMap, waits for
 * ReceiveMapChunk to assemble and decode one packed image bundle. Both paths end in OnMapLoaded,
 * which runs once per load. The static Territories, ImageCache, MapWidth and MapHeight are what
 * DrawMap, HitTest and MakeHole read and change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class MapManager
{
    /// <summary>
    /// True only once a load has finished, no requested land image is still outstanding, the map
    /// has a positive size, and every territory is non-null and reports IsValid. The first failing
    /// check returns false at once.
    /// </summary>
    public bool IsReady
    {
        get
        {
            if (!this.mapLoaded || this.pendingImageIds.Count != 0 || MapManager.MapWidth <= 0 || MapManager.MapHeight <= 0)
            {
                return false;
            }
            for (int i = 0; i < MapManager.Territories.GetCount(); i++)
            {
                BulletHole territory = (BulletHole)MapManager.Territories.GetAt(i);
                if (territory == null || !territory.IsValid)
                {
                    return false;
                }
            }
            return true;
        }
    }
    /// <summary>
    /// Progress of a chunked load as a whole percent. It is -1 when no chunked load runs and 0
    /// before the first chunk sizes the buffer; otherwise it is received*100/capacity, so 12000 of
    /// 48000 bytes gives 25. The 0x1000000 capacity cap in ReceiveMapChunk keeps received*100
    /// within int range, at most about 1.68 billion.
    /// </summary>
    public int DownloadPercent
    {
        get
        {
            if (!this.v2Loading)
            {
                return -1;
            }
            return this.v2Buffer == null ? 0 : this.v2Received * 100 / this.v2Buffer.Length;
        }
    }
    /// <summary>
    /// A map entry of exactly 8 bytes, with zeros at positions 4 and 5 and the fixed bytes 0x56 and
    /// 0x32 at 6 and 7, marks a map whose content arrives in chunks instead of being parsed from
    /// the entry. Null or any other length is not such a marker.
    /// </summary>
    public static bool IsValidMapData(sbyte[] data)
    {
        return data != null && data.Length == 8 && data[4] == 0 && data[5] == 0 && data[6] == 0x56 && data[7] == 0x32;
    }
    /// <summary>
    /// Does nothing unless the stored entry for mapId is a chunked-map marker. SelectMap must run
    /// first because its ResetMapState clears v2Loading; the flag is set afterwards so that
    /// ReceiveMapChunk accepts chunks. The request id is 0x100 + mapId, so map 3 asks for 259,
    /// above the 0..255 land ids that LoadMap requests.
    /// </summary>
    public void RequestMap(int mapId)
    {
        if (!MapManager.IsValidMapData(GetMapData(mapId)))
        {
            return;
        }
        SelectMap(mapId);
        v2Loading = true;
        ServerMessenger.GetInstance().SendMaterialIconRequest((short)(0x100 + mapId));
    }
    /// <summary>
    /// Land ids requested in LoadMap whose image has not yet reached SetLandImage. Removing an id
    /// is what counts it as received, so duplicate or unrequested ids never advance the count.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<int> pendingImageIds = new System.Collections.Generic.HashSet<int>();
    /// <summary>
    /// Decoded overlay images of a chunked map, in stream order. ResetMapState destroys their
    /// textures and empties the list.
    /// </summary>
    private readonly System.Collections.Generic.List<OverlayEntry> overlays = new System.Collections.Generic.List<OverlayEntry>();
    /// <summary>
    /// Drops all chunked-load progress and destroys the textures it created. Territories are
    /// cleared and mapLoaded is reset only when a chunked territory existed, so the territories of
    /// a classic map survive this call.
    /// </summary>
    public void ResetMapState()
    {
        this.v2Loading = false;
        this.v2Buffer = null;
        this.v2Received = 0;
        if (this.v2Territory != null)
        {
            this.v2Territory.Release();
            this.v2Territory = null;
            Territories.ClearAll();
            this.mapLoaded = false;
        }
        if (this.v2Background != null)
        {
            UnityEngine.Object.Destroy(this.v2Background.Texture);
            this.v2Background = null;
        }
        foreach (OverlayEntry image in this.overlays)
        {
            UnityEngine.Object.Destroy(image.Image.Texture);
        }
        this.overlays.Clear();
    }
    /// <summary>
    /// Accepts one chunk for the map being loaded; chunks for another map, or arriving when no
    /// chunked load is active, are ignored. Each message carries the total capacity and this
    /// chunk's offset ahead of the bytes.
    /// </summary>
    public void ReceiveMapChunk(int mapId, int length, ByteReader msg)
    {
        if (!this.v2Loading || this.CurrentMapId != mapId)
        {
            return;
        }
        int capacity = msg.ReadInt();
        int offset = msg.ReadInt();
        // Chunks must arrive in order and agree on one total. Capacity must be 1 byte to 16 MiB
        // and the chunk 1..24000 bytes, all present in the message. The offset must equal the
        // bytes already stored, the chunk must fit before capacity, and capacity must match an
        // existing buffer. For example, capacity 50000 accepts 24000 at 0, 24000 at 24000, then
        // 2000 at 48000. Any violation abandons the whole load.
        if (capacity <= 0 || capacity > 0x1000000 || length <= 0 || length > 24000 || length > msg.Remaining() || offset != this.v2Received || length > capacity - offset || this.v2Buffer != null && this.v2Buffer.Length != capacity)
        {
            this.ResetMapState();
            GameMain.ShowMessage("Dữ liệu Map V2 không hợp lệ.");
            return;
        }
        if (this.v2Buffer == null)
        {
            this.v2Buffer = new byte[capacity];
        }
        for (int i = 0; i < length; i++)
        {
            this.v2Buffer[offset + i] = ((byte)msg.ReadSByteAlias());
        }
        this.v2Received += length;
        // Decoding starts only when the last byte has been stored.
        if (this.v2Received != capacity)
        {
            return;
        }
        // Buffer layout: a bool flag, the required main image, an optional background image, a
        // big-endian overlay count of 0..255, then per overlay a layer byte, four big-endian
        // shorts and an image. A read past the end, a bad image or a trailing byte throws, and the
        // handler below resets everything.
        try
        {
            using (MemoryStream packet = new MemoryStream(this.v2Buffer))
            {
                using (BinaryReader reader = new BinaryReader(packet))
                {
                    bool fromBitmap = reader.ReadBoolean();
                    Texture2 mainTexture = MapManager.ReadEmbeddedImage(reader, false);
                    // The main image becomes a single territory with land id 0xff, which replaces
                    // everything in Territories only after the whole buffer has been read.
                    this.v2Territory = new BulletHole(0xff, 0, 0, (Texture2)null, fromBitmap);
                    this.v2Territory.AssignTexture(mainTexture);
                    this.v2Background = MapManager.ReadEmbeddedImage(reader, true);
                    int overlayCount = MapManager.ReadBigEndianShort(reader);
                    if (overlayCount < 0 || overlayCount > 0xff)
                    {
                        throw new InvalidDataException();
                    }
                    for (int j = 0; j < overlayCount; j++)
                    {
                        OverlayEntry item = new OverlayEntry
                        {
                            LayerId = reader.ReadByte(),
                            X = MapManager.ReadBigEndianShort(reader),
                            Y = MapManager.ReadBigEndianShort(reader),
                            Width = MapManager.ReadBigEndianShort(reader),
                            Height = MapManager.ReadBigEndianShort(reader),
                            Image = MapManager.ReadEmbeddedImage(reader, false)
                        };
                        this.overlays.Add(item);
                    }
                    // The buffer must be consumed exactly; leftover bytes make the whole map
                    // invalid.
                    if (packet.Position != packet.Length)
                    {
                        throw new InvalidDataException();
                    }
                    // Map size comes from the main image's dimensions.
                    MapManager.MapWidth = this.v2Territory.width;
                    MapManager.MapHeight = this.v2Territory.height;
                    Territories.ClearAll();
                    Territories.Add(this.v2Territory);
                }
            }

            // Loading state is cleared before OnMapLoaded, so DownloadPercent reads -1 afterwards;
            // the decoded territory, background and overlays stay for drawing.
            this.v2Buffer = null;
            this.v2Received = 0;
            this.v2Loading = false;
            this.OnMapLoaded();
        }
        catch (Exception)
        {
            // Reset also destroys any overlay textures already decoded and releases the territory
            // if it was created.
            this.ResetMapState();
            GameMain.ShowMessage("Không tải được ảnh Map V2.");
        }
    }
    /// <summary>
    /// Reads the high byte first, so 0x01 0x2C gives 300. Values from 0x8000 upward come out
    /// negative, so 0xFF 0xFF gives -1, which the overlay count check rejects.
    /// </summary>
    private static short ReadBigEndianShort(BinaryReader reader)
    {
        return (short)((reader.ReadByte() << 8) | reader.ReadByte());
    }
    /// <summary>
    /// Reads a 4-byte big-endian length, then decodes that many bytes as an image with
    /// ImageConversion.LoadImage. A zero length yields null only when optional. Otherwise the
    /// length must be positive and fit in the rest of the stream, so a length with its top bit set
    /// reads as negative and is rejected.
    /// </summary>
    private static Texture2 ReadEmbeddedImage(BinaryReader reader, bool optional)
    {
        int size = (((reader.ReadByte() << 0x18) | (reader.ReadByte() << 0x10)) | (reader.ReadByte() << 8)) | reader.ReadByte();
        if (size == 0 && optional)
        {
            return (Texture2)null;
        }
        if (size <= 0 || (long)size > (reader.BaseStream.Length - reader.BaseStream.Position))
        {
            throw new InvalidDataException();
        }
        var texture = new Texture2();
        // On a decode failure the new texture is destroyed before throwing, so no texture is left
        // behind.
        if (!ImageConversion.LoadImage(texture.Texture, reader.ReadBytes(size)))
        {
            UnityEngine.Object.Destroy(texture.Texture);
            throw new InvalidDataException();
        }
        // Width and Height are copied from the decoded texture, so drawing uses the image's own
        // size.
        texture.Width = texture.Texture.width;
        texture.Height = texture.Texture.height;
        texture.Texture.wrapMode = TextureWrapMode.Clamp;
        texture.Texture.filterMode = FilterMode.Bilinear;
        return texture;
    }

    /// <summary>
    /// Draws each overlay whose layer matches, in list order, at its own position and size. DrawMap
    /// draws layer 0 under the territories and layer 1 over them, and DrawTopOverlays draws layer
    /// 2; these draw no other layer ids.
    /// </summary>
    private void DrawOverlayLayer(GuiPainter painter, int layer)
    {
        foreach (OverlayEntry image in this.overlays)
        {
            if (image.LayerId == layer)
            {
                painter.DrawFlippedTexture(image.Image, image.X, image.Y, image.Width, image.Height, 0, false);
            }
        }
    }
    public void DrawTopOverlays(GuiPainter painter)
    {
        if (!BattleScene.IsBlinded)
        {
            this.DrawOverlayLayer(painter, 2);
        }
    }
    /// <summary>
    /// Order matters. ResetMapState discards any chunked map, then flags and pending ids are
    /// cleared and CurrentMapId is set before LoadMap, which looks up the background by
    /// CurrentMapId.
    /// </summary>
    public void SelectMap(int mapId)
    {
        this.ResetMapState();
        IsReloading = false;
        this.mapLoaded = false;
        this.pendingImageIds.Clear();
        this.CurrentMapId = mapId;
        this.LoadMap(mapId);
    }
    public void Reserved()
    {
    }

    public void ClearMapFiles()
    {
        MapManager.MapFiles.ClearAll();
    }

    /// <summary>
    /// Scans every entry and returns the data of the last one with this id, or null if none
    /// matches.
    /// </summary>
    public sbyte[] GetMapData(int mapId)
    {
        sbyte[] result = null;
        if (MapManager.MapFiles != null)
        {
            GameUtil.Log("!null");
        }
        else
        {
            GameUtil.Log("null");
        }
        GameUtil.Log("map file size= " + MapManager.MapFiles.GetCount());
        for (int i = 0; i < MapManager.MapFiles.GetCount(); i++)
        {
            MapInfo mapInfo = (MapInfo)MapManager.MapFiles.GetAt(i);
            if (mapInfo.MapId == mapId)
            {
                result = mapInfo.Data;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the entry at position id in MapFiles, or null when id is negative or not below the
    /// count.
    /// </summary>
    public static MapInfo GetMapFileByIndex(int id)
    {
        for (int i = 0; i < MapManager.MapFiles.GetCount(); i++)
        {
            MapInfo mapInfo = (MapInfo)MapManager.MapFiles.GetAt(i);
            if (i == id)
            {
                return mapInfo;
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike GetMapData, returns the first entry with a matching id, or null when there is none.
    /// </summary>
    public static MapInfo FindMapFileById(int id)
    {
        for (int i = 0; i < MapManager.MapFiles.GetCount(); i++)
        {
            MapInfo mapInfo = (MapInfo)MapManager.MapFiles.GetAt(i);
            if (mapInfo.MapId == id)
            {
                return mapInfo;
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search of RestrictedIds; while that array stays empty, every land id is unrestricted.
    /// LoadMap passes the negation into each BulletHole it builds.
    /// </summary>
    public bool IsRestricted(int landId)
    {
        for (int i = 0; i < MapManager.RestrictedIds.Length; i++)
        {
            if (landId == (int)MapManager.RestrictedIds[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Applies a received land image to every territory with that land id, counts it toward map
    /// completion and caches it. A null image, or one without a texture, is ignored and counts for
    /// nothing.
    /// </summary>
    public void SetLandImage(int landId, Texture2 image)
    {
        if (image == null || !(image.Texture != null))
        {
            return;
        }

        for (int i = 0; i < MapManager.Territories.GetCount(); i++)
        {
            BulletHole territory = (BulletHole)MapManager.Territories.GetAt(i);
            if (territory.landId == landId)
            {
                territory.InitFromTexture(image);
            }
        }
        Clock.ljo();
        GameUtil.Log("count 1= " + this.expectedImageCount.ToString() + " count 2= " + this.receivedImageCount);
        // Only an id that is still pending counts, so a repeated or unrequested image cannot
        // finish the load early; the last expected one triggers OnMapLoaded.
        if (this.pendingImageIds.Remove(landId))
        {
            this.receivedImageCount++;
            if (this.receivedImageCount == this.expectedImageCount)
            {
                this.OnMapLoaded();
            }
        }
        // Every accepted image is cached even if it was not pending, so a later LoadMap can reuse
        // it without a request.
        MapManager.ImageCache.Add(new ObjectBinding(image, landId));
        // The cache limit is 30 images, or 5 when BackgroundRenderer.IsDisabled. The oldest
        // entries, at the front, are dropped first, so a sixth image under limit 5 removes the
        // entry at index 0.
        int num = (!BackgroundRenderer.IsDisabled) ? 30 : 5;
        if (MapManager.ImageCache.GetCount() >= num)
        {
            while (MapManager.ImageCache.GetCount() > num)
            {
                MapManager.ImageCache.RemoveAt(0);
            }
        }
        GameUtil.Log("Image map size= " + MapManager.ImageCache.GetCount());
    }

    /// <summary>
    /// True if any cached image belongs to this land id; GetImage below returns the first such
    /// image, or null.
    /// </summary>
    public bool HasImage(int landId)
    {
        for (int i = 0; i < MapManager.ImageCache.GetCount(); i++)
        {
            if (((ObjectBinding)MapManager.ImageCache.GetAt(i)).Index == landId)
            {
                return true;
            }
        }
        return false;
    }

    public Texture2 GetImage(int landId)
    {
        for (int i = 0; i < MapManager.ImageCache.GetCount(); i++)
        {
            ObjectBinding binding = (ObjectBinding)MapManager.ImageCache.GetAt(i);
            if (binding.Index == landId)
            {
                return binding.Target;
            }
        }
        return null;
    }

    /// <summary>
    /// True if some territory with this land id has non-null pixelData. GetSpecialIds returns the
    /// pixelData of the first territory with the id, which may be null.
    /// </summary>
    public static bool HasSpecialLand(int id)
    {
        for (int i = 0; i < MapManager.Territories.GetCount(); i++)
        {
            BulletHole territory = (BulletHole)MapManager.Territories.GetAt(i);
            if (territory.pixelData != null && territory.landId == id)
            {
                return true;
            }
        }
        return false;
    }

    public static int[] GetSpecialIds(int idImageLand)
    {
        for (int i = 0; i < MapManager.Territories.GetCount(); i++)
        {
            BulletHole territory = (BulletHole)MapManager.Territories.GetAt(i);
            if (territory.landId == idImageLand)
            {
                return territory.pixelData;
            }
        }
        return null;
    }
    /// <summary>
    /// Finishes a load at most once, guarded by mapLoaded, which SelectMap and LoadMap reset. For
    /// BossType 5 it only asks the server to start. Otherwise, when the game is ready and no
    /// redirect is pending, it clears dialogs and toasts and shows the boss room.
    /// </summary>
    private void OnMapLoaded()
    {
        if (this.mapLoaded)
        {
            return;
        }
        this.mapLoaded = true;
        if (BossRoomScreen.BossType == 5)
        {
            ServerMessenger.GetInstance().SendStartGame();
        }
        // A battle that has started (R20, also for a resumed match) stays in battle.
        if (GameBootstrap2.IsReady && !MainMenu.RedirectPending && BossRoomScreen.BossType != 5 && (GameMain.GameScreenView == null || !GameMain.GameScreenView.IsBattleStarted))
        {
            GameMain.ClearDialog();
            Toast.Clear();
            if (GameMain.CurrentScreen != GameMain.BossRoom)
            {
                GameMain.BossRoom.SwitchToMe();
            }
        }
    }

    /// <summary>
    /// Parses a classic map entry: 16-bit width and height, a byte land count, then per land a byte
    /// id followed by two 16-bit values passed to BulletHole. Each land gets its territory at once.
    /// The image comes from ImageCache when present; otherwise it is requested from the server.
    /// </summary>
    private void LoadMap(int id)
    {
        sbyte[] mapData = this.GetMapData(id);
        // With no entry for the id, dialogs are cleared, an error is shown and nothing is loaded.
        if (mapData == null)
        {
            GameMain.ClearDialog();
            GameMain.ShowMessage("Không tải được bản đồ. Vui lòng vào lại phòng.");
            return;
        }
        this.mapLoaded = false;
        // A chunked-map marker has nothing to parse here; its content comes through
        // ReceiveMapChunk after RequestMap.
        if (IsValidMapData(mapData))
        {
            return;
        }
        GameUtil.Log("########## " + mapData.Length);
        AssetReader reader = new AssetReader(mapData);
        this.expectedImageCount = 0;
        this.receivedImageCount = 0;
        this.pendingImageIds.Clear();
        MapManager.MapWidth = (int)reader.ReadInt16();
        MapManager.MapHeight = (int)reader.ReadInt16();
        // SunRayY sits 160 above the bottom edge, so a height of 600 gives 440.
        BackgroundRenderer.SunRayY = MapManager.MapHeight - 160;
        GameUtil.Log("2 map w= " + MapManager.MapWidth + " mapHeight=" + MapManager.MapHeight);
        int num = (int)reader.ReadByte();
        GameUtil.Log("nLand= " + num);
        int[] array = new int[num];
        KeyedStore requested = new KeyedStore();
        for (int i = 0; i < num; i++)
        {
            array[i] = (int)reader.ReadByte();
            GameUtil.Log("i= " + i + " = " + array[i]);
            if (this.HasImage(array[i]))
            {
                BulletHole item = new BulletHole(array[i], (int)reader.ReadInt16(), (int)reader.ReadInt16(), this.GetImage(array[i]), !this.IsRestricted(array[i]));
                // variant records the land's position in the entry, 0 for the first land.
                item.variant = i;
                this.AddTerritory(item);
            }
            else
            {
                BulletHole item = new BulletHole(array[i], (int)reader.ReadInt16(), (int)reader.ReadInt16(), (Texture2)null, !this.IsRestricted(array[i]));
                item.variant = i;
                this.AddTerritory(item);
                // The request and pending entry are made only when requested.lor returns false for
                // the id's string key. requested.loo then stores a binding under that key, so a
                // land id repeated in the same map is requested once.
                if (!requested.lor(array[i].ToString() + string.Empty))
                {
                    this.pendingImageIds.Add(array[i]);
                    ServerMessenger.GetInstance().SendMaterialIconRequest((short)array[i]);
                }
                requested.loo(array[i].ToString() + string.Empty, new ObjectBinding(null, array[i]));
            }
        }
        mapData = null;
        reader.Skip();
        if (requested != null)
        {
            // expectedImageCount is taken from requested.lon, and SetLandImage compares its
            // received count to this value.
            this.expectedImageCount = requested.lon();
        }
        requested.lol();
        requested = null;
        // The background id comes from the MapFiles entry for CurrentMapId.
        BackgroundRenderer.LoadBackground(MapManager.FindMapFileById(this.CurrentMapId).BackgroundId);
        // When every land image was already cached, nothing is pending, so the load completes at
        // once.
        if (this.expectedImageCount == 0)
        {
            this.OnMapLoaded();
        }
    }
    public void AddTerritory(BulletHole territory)
    {
        MapManager.Territories.Add(territory);
    }

    public BulletHole GetTerritory(int index)
    {
        return (BulletHole)MapManager.Territories.GetAt(index);
    }
    /// <summary>
    /// True when the point lies inside some territory's rectangle, anchored at (centerX, centerY),
    /// and that territory's pixel there is opaque. Pixel coordinates are relative: for the point
    /// (130, 250), a territory at (100, 200) is sampled at (30, 50).
    /// </summary>
    public bool HitTest(int x, int y)
    {
        for (int i = 0; i < MapManager.Territories.GetCount(); i++)
        {
            this.scanTerritory = (BulletHole)MapManager.Territories.GetAt(i);
            if (GameUtil.PointInRect(x, y, this.scanTerritory.centerX, this.scanTerritory.centerY, this.scanTerritory.width, this.scanTerritory.height) && GameUtil.IsOpaqueColor(this.scanTerritory.GetPixel(x - this.scanTerritory.centerX, y - this.scanTerritory.centerY)))
            {
                return true;
            }
        }
        return false;
    }
    public static bool CanPlaceAt(int x, int y, sbyte type)
    {
        return false;
    }

    public static void LoadRockTextures()
    {
        MapManager.RockTexture1 = GameMain.LoadImage("/eff/rock1.png");
        MapManager.RockTexture2 = GameMain.LoadImage("/eff/rock2.png");
    }

    /// <summary>
    /// Chunked-load state: v2Buffer is allocated on the first chunk at the announced capacity,
    /// v2Received counts the bytes stored, and v2Loading gates ReceiveMapChunk and DownloadPercent.
    /// v2Territory and v2Background hold the decoded result until ResetMapState.
    /// </summary>
    private BulletHole v2Territory;
    private Texture2 v2Background;
    private byte[] v2Buffer;
    private int v2Received;
    private bool v2Loading;
    /// <summary>
    /// For a chunked map, only its single territory is stamped, and only when its fromBitmap is
    /// set, using the active player's Mode, or 0 without one. Nothing else in this method runs for
    /// it.
    /// </summary>
    public void MakeHole(int x, int y, sbyte type)
    {
        if (this.v2Territory != null)
        {
            Player d = PlayerManager.GetActivePlayer();
            if (this.v2Territory.fromBitmap)
            {
                this.v2Territory.StampHole(x, y, type, (d == null) ? 0 : d.Mode);
            }
            return;
        }
        // Rock textures are loaded lazily, so debris can be tinted even if LoadRockTextures was
        // not called.
        if (MapManager.RockTexture1 == null || MapManager.RockTexture1.Texture == null)
        {
            MapManager.RockTexture1 = GameMain.LoadImage("/eff/rock1.png");
        }
        if (MapManager.RockTexture2 == null || MapManager.RockTexture2.Texture == null)
        {
            MapManager.RockTexture2 = GameMain.LoadImage("/eff/rock2.png");
        }
        GameUtil.Log("makehole:     x= " + x + " y=" + y);
        // Two rectangles are centered on (x, y): the hole size for carving, damage and debris, and
        // the atlas size for marking territories dirty. A width of 40 at x 300 spans 280 to 320.
        int width = BulletHole.GetWidth(type);
        int height = BulletHole.GetHeight(type);
        int width2 = BulletHole.GetAtlasWidth(type);
        int height2 = BulletHole.GetAtlasHeight(type);
        // Debris lists are rebuilt for each hole. Each land id gets at most one tinted texture per
        // list, and only when its LandColors entry is non-zero and the background renderer is
        // enabled.
        Effect2.ImageList.ClearAll();
        Effect2.AnimList.ClearAll();
        for (int i = 0; i < MapManager.Territories.GetCount(); i++)
        {
            this.scanTerritory = (BulletHole)MapManager.Territories.GetAt(i);
            if (this.scanTerritory.fromBitmap && GameUtil.RectsOverlap(x - width / 2, y - height / 2, width, height, this.scanTerritory.centerX, this.scanTerritory.centerY, this.scanTerritory.width, this.scanTerritory.height))
            {
                if (MapManager.RockTexture1 != null && MapManager.RockTexture1.Texture != null && this.scanTerritory.landId <= MapManager.LandColors.Length - 1 && !Effect2.ContainsImage(this.scanTerritory.landId) && MapManager.LandColors[this.scanTerritory.landId - 1] != 0 && !BackgroundRenderer.IsDisabled)
                {
                    Effect2.ImageList.Add(new GridSlot(this.scanTerritory.landId, GuiPainter.BlendTexture(MapManager.RockTexture1, 0.6f, MapManager.LandColors[this.scanTerritory.landId - 1])));
                }
                if (MapManager.RockTexture2 != null && MapManager.RockTexture2.Texture != null && this.scanTerritory.landId <= MapManager.LandColors.Length - 1 && !Effect2.ContainsAnim(this.scanTerritory.landId) && MapManager.LandColors[this.scanTerritory.landId - 1] != 0 && !BackgroundRenderer.IsDisabled)
                {
                    Effect2.AnimList.Add(new GridSlot(this.scanTerritory.landId, GuiPainter.BlendTexture(MapManager.RockTexture2, 0.6f, MapManager.LandColors[this.scanTerritory.landId - 1])));
                }
                ((BulletHole)MapManager.Territories.GetAt(i)).Carve(x, y, type);
            }
        }
        // A second pass, after all carving, marks dirty every bitmap territory that overlaps the
        // atlas rectangle.
        for (int j = 0; j < MapManager.Territories.GetCount(); j++)
        {
            this.scanTerritory = (BulletHole)MapManager.Territories.GetAt(j);
            if (this.scanTerritory.fromBitmap && GameUtil.RectsOverlap(x - width2 / 2, y - height2 / 2, width2, height2, this.scanTerritory.centerX, this.scanTerritory.centerY, this.scanTerritory.width, this.scanTerritory.height))
            {
                ((BulletHole)MapManager.Territories.GetAt(j)).MarkDirty(x, y, type);
            }
        }
        // Players whose position falls in the hole rectangle are hurt unless State is 5 or eoe is
        // 30, facing 0 when the hole is to their right and 2 otherwise. All of them get flags set
        // for a new ground check.
        for (int k = 0; k < PlayerManager.Players.Length; k++)
        {
            if (PlayerManager.Players[k] != null && GameUtil.PointInRect(PlayerManager.Players[k].PosX, PlayerManager.Players[k].PosY, x - width / 2, y - height / 2, width, height))
            {
                if (PlayerManager.Players[k].State != 5 && PlayerManager.Players[k].eoe != 30)
                {
                    PlayerManager.Players[k].EnterHurt((x > PlayerManager.Players[k].PosX) ? 0 : 2);
                }
                PlayerManager.Players[k].ems = false;
                PlayerManager.Players[k].NeedsGroundCheck = true;
                PlayerManager.Players[k].AimTargetSent = true;
            }
        }
        // Every time bomb in BattleScene is flagged with CheckBlocked, whether or not it is near
        // the hole.
        for (int l = 0; l < BattleScene.TimeBombs.GetCount(); l++)
        {
            DropItem item = (DropItem)BattleScene.TimeBombs.GetAt(l);
            if (item != null)
            {
                if (!item.CheckBlocked)
                {
                    item.CheckBlocked = true;
                }
            }
        }
    }
    public void RefreshTerritories()
    {
        for (int i = 0; i < MapManager.Territories.GetCount(); i++)
        {
            if ((BulletHole)MapManager.Territories.GetAt(i) != null)
            {
                ((BulletHole)MapManager.Territories.GetAt(i)).Rebuild();
            }
        }
    }
    /// <summary>
    /// Draw order: the chunked background stretched to MapWidth by MapHeight, overlay layer 0, each
    /// non-null territory in list order, then overlay layer 1.
    /// </summary>
    public void DrawMap(GuiPainter painter)
    {
        // No part of the map is drawn while BattleScene.IsBlinded is set.
        if (BattleScene.IsBlinded)
        {
            return;
        }
        if (this.v2Background != null)
        {
            painter.DrawFlippedTexture(this.v2Background, 0, 0, MapManager.MapWidth, MapManager.MapHeight, 0, false);
        }
        this.DrawOverlayLayer(painter, 0);
        for (int i = 0; i < MapManager.Territories.GetCount(); i++)
        {
            if ((BulletHole)MapManager.Territories.GetAt(i) != null)
            {
                ((BulletHole)MapManager.Territories.GetAt(i)).Draw(painter);
            }
        }
        this.DrawOverlayLayer(painter, 1);
    }

    public void DrawBackLayer(GuiPainter painter)
    {
        if (BattleScene.IsBlinded)
        {
        }
    }

    public void DrawFrontLayer(GuiPainter painter)
    {
        if (BattleScene.IsBlinded)
        {
        }
    }

    /// <summary>
    /// Rebuilds MapFiles from a server message: a byte map count, then per map an sbyte id, a short
    /// length, that many data bytes, a name, a short background id and an sbyte type. On any
    /// exception it logs and stops, so MapFiles keeps the entries read so far.
    /// </summary>
    public static void ReadMapData(ByteReader msg)
    {
        try
        {
            MapManager.MapCount = msg.ReadByte();
            GameUtil.Log("num = " + MapManager.MapCount);
            MapManager.MapNames = new string[MapManager.MapCount];
            MapManager.MapFiles.ClearAll();
            for (int i = 0; i < MapManager.MapCount; i++)
            {
                sbyte mapId = msg.ReadSByteAlias();
                short length = msg.ReadShort();
                sbyte[] data = new sbyte[length];
                msg.ReadBytesRange(ref data, 0, (int)length);
                string mapName = msg.ReadText();
                short backgroundId = msg.ReadShort();
                sbyte mapType = msg.ReadSByteAlias();
                MapInfo item = new MapInfo(data, mapId, mapName, backgroundId, mapType);
                MapManager.MapFiles.Add(item);
                data = null;
            }
            WaitingRoom.ResetPreviewQueue();
            GameUtil.Log("DOC XONG DU LIEU MAP");
        }
        catch (Exception)
        {
            Logger.LogError("readDataMap MM");
        }
    }

    /// <summary>
    /// Clears territories, cached images and TerrainCache, leaving MapFiles and the map size
    /// unchanged.
    /// </summary>
    public static void ClearAllMapData()
    {
        MapManager.TerrainCache.ClearAll();
        MapManager.Territories.ClearAll();
        MapManager.ImageCache.ClearAll();
    }
    public static int MapWidth;
    public static int MapHeight;
    /// <summary>
    /// Territories is shared across the program: LoadMap appends to it, a chunked load replaces it
    /// with one entry, and drawing, hit tests and holes walk it in order.
    /// </summary>
    public static ObjectList Territories = new ObjectList();
    public static ObjectList MapFiles = new ObjectList();
    /// <summary>
    /// Cached land images as ObjectBinding entries keyed by land id, oldest first.
    /// </summary>
    public static ObjectList ImageCache = new ObjectList();
    public static ObjectList TerrainCache = new ObjectList();
    public static string[] MapNames;
    public static int MapCount;
    public static short[] RestrictedIds = new short[0];
    // Debris tint per land id minus one; 0 means no debris. No table arrives from the server, so every land starts at 0.
    public static int[] LandColors = new int[0];
    public static Texture2 RockTexture1;
    public static Texture2 RockTexture2;
    public static bool IsReloading;
    /// <summary>
    /// Stays -1 until SelectMap runs; ReceiveMapChunk accepts only chunks tagged with this id.
    /// </summary>
    public int CurrentMapId = -1;
    private bool mapLoaded;
    /// <summary>
    /// Number of distinct land images LoadMap waits for, and how many of them have arrived; when
    /// the two are equal, the load ends.
    /// </summary>
    private int expectedImageCount;
    private int receivedImageCount;
    /// <summary>
    /// Scratch reference reused by HitTest and MakeHole while walking Territories.
    /// </summary>
    private BulletHole scanTerritory;
}
