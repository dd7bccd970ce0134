/// <summary>
/// Holds one map's raw bytes, identifiers and per-layer tile values. The constructor derives Width
/// and Height from the data header and logs them. RefreshLayers copies TileIndices into the Tile
/// fields and sets HasExtraLayer from slot 4.
/// </summary>
public class MapInfo
{
	public MapInfo(sbyte[] data, sbyte mapId, string mapName, short startFlags, sbyte backgroundId)
	{
		this.Data = data;
		this.MapId = mapId;
		this.BackgroundId = backgroundId;
		this.StartFlags = startFlags;
		this.MapName = mapName;
		// Bytes 0-1 are read as an unsigned short and divided by 24 with truncation, so 480 gives
		// 20. Height is derived the same way from bytes 2-3.
		this.Width = GameUtil.ReadUShort(0, data) / 24;
		this.Height = GameUtil.ReadUShort(2, data) / 24;
		GameUtil.Log(string.Concat(new string[]
		{
			"map ID= ",
			mapId.ToString(),
			" mapName= ",
			mapName,
			" bgID= ",
			backgroundId.ToString(),
			" W= ",
			this.Width.ToString(),
			" H= ",
			this.Height.ToString()
		}));
		this.RefreshLayers();
	}

	public void RefreshLayers()
	{
		this.Tile0 = this.TileIndices[0];
		this.Tile2 = this.TileIndices[2];
		this.Tile1 = this.TileIndices[1];
		this.Tile4 = this.TileIndices[4];
		this.Tile3 = this.TileIndices[3];
		if (this.Tile4 != -1)
		{
			this.HasExtraLayer = true;
		}
		else
		{
			this.HasExtraLayer = false;
		}
	}

	public sbyte[] Data;

	public sbyte MapId;

	public string MapName;

	public short Tile0;

	public short Tile1;

	public short Tile4;

	public short Tile3;

	public short Tile2;

	public short[] TileIndices = new short[5];

	public sbyte BackgroundId;

	public short StartFlags;

	public bool HasExtraLayer;

	public int Width;

	public int Height;

	public bool IsReady;
}
