/*
 * Reads and writes a Tilemap in the DataItem text format. The file, stream and string-list entry
 * points all pass through LoadTilemapFromDataItem or SaveTilemapToDataItem. The format holds an
 * optional SIZE point, an OUT_OF_BOUNDS index and a MAP section with one comma-separated ROW per
 * tile row.
 */
using GalaxyReimagined.Files;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.IO;

namespace GalaxyReimagined.Tilemaps;
internal static class TilemapFile {
	public const string IDENTIFIER_MAP_SIZE = "SIZE";
	public const string IDENTIFIER_OUT_OF_BOUNDS_TILE = "OUT_OF_BOUNDS";
	public const string IDENTIFIER_MAP = "MAP";
	public const string IDENTIFIER_TILE_ROW = "ROW";

	public static void LoadTilemapFromFile(string filename, Tilemap tilemap) {
		DataItem dataItem = DataItemReader.LoadFromFile(filename);
		LoadTilemapFromDataItem(dataItem, tilemap);
	}

	public static void LoadTilemapFromStream(Stream stream, Tilemap tilemap) {
		DataItem dataItem = DataItemReader.LoadFromStream(stream);
		LoadTilemapFromDataItem(dataItem, tilemap);
	}

	public static void LoadTilemapFromStrings(IEnumerable<string> strings, Tilemap tilemap) {
		DataItem dataItem = DataItemReader.LoadFromStrings(strings);
		LoadTilemapFromDataItem(dataItem, tilemap);
	}

	public static void LoadTilemapFromDataItem(DataItem dataItem, Tilemap tilemap) {
		// Without SIZE, the tilemap keeps its current size and rows are parsed against that width.
		// Data saved with includeSize false needs the map sized beforehand.
		if(dataItem.GetChildExists(IDENTIFIER_MAP_SIZE)) {
			Point size = dataItem.GetChildValuePoint(IDENTIFIER_MAP_SIZE, null);
			tilemap.SetSize(size.X, size.Y, false);
		}
		tilemap.OutOfBoundsTileIndex = dataItem.GetChildValueInt(IDENTIFIER_OUT_OF_BOUNDS_TILE, 0);
		DataItem mapItem = dataItem.GetChild(IDENTIFIER_MAP);
		int y = 0;
		foreach(DataItem item in mapItem.GetChildren(IDENTIFIER_TILE_ROW)) {
			string[] indices = item.Value.Split(',');
			// Values past the map width are ignored. A row with fewer values than the width, or
			// more ROW entries than the height, throws IndexOutOfRangeException.
			for(int i = 0; i < tilemap.Width; i++) {
				tilemap.TileIndices[i, y] = int.Parse(indices[i]);
			}
			y++;
		}
	}

	public static void SaveTilemapToFile(string filename, Tilemap tilemap, bool includeSize = true) {
		DataItem dataItem = new();
		SaveTilemapToDataItem(dataItem, tilemap, includeSize);
		DataItemWriter.SaveToFile(filename, dataItem);
	}

	public static void SaveTilemapToStream(Stream stream, Tilemap tilemap, bool includeSize = true) {
		DataItem dataItem = new();
		SaveTilemapToDataItem(dataItem, tilemap, includeSize);
		DataItemWriter.SaveToStream(stream, dataItem);
	}

	public static List<string> SaveTilemapToStrings(Tilemap tilemap, bool includeSize = true) {
		DataItem dataItem = new();
		SaveTilemapToDataItem(dataItem, tilemap, includeSize);
		return DataItemWriter.SaveToStrings(dataItem);
	}

	public static void SaveTilemapToDataItem(DataItem dataItem, Tilemap tilemap, bool includeSize = true) {
		if(includeSize) {
			dataItem.SetChildValuePoint(IDENTIFIER_MAP_SIZE, new Point(tilemap.Width, tilemap.Height));
		}
		dataItem.SetChildValueInt(IDENTIFIER_OUT_OF_BOUNDS_TILE, tilemap.OutOfBoundsTileIndex);
		DataItem mapItem = dataItem.AddChildSectionDataItem(IDENTIFIER_MAP);
		int charsPerTile = 0;
		int[,] tileIndices = tilemap.TileIndices; // Short alias so we don't call Get and GetLenght millions of times.
		int upperBound1st = tileIndices.GetUpperBound(0);
		int upperBound2nd = tileIndices.GetUpperBound(1);
		for(int x = tileIndices.GetLowerBound(0); x <= upperBound1st; x++) {
			for(int y = tileIndices.GetLowerBound(1); y <= upperBound2nd; y++) {
				int index = tileIndices[x, y];
				// Finds the widest index so that every cell can be zero-padded to the same width.
				// With a largest index of 123, a 5 is written as 005, and int.Parse reads it back
				// as 5.
				charsPerTile = System.Math.Max(charsPerTile, index.ToString().Length);
			}
		}
		// Rows are written top to bottom, one ROW per y, matching the order in which
		// LoadTilemapFromDataItem fills them.
		for(int row = 0; row < tilemap.Height; row++) {
			string rowString = "";
			for(int column = 0; column < tilemap.Width; column++) {
				rowString += tilemap.TileIndices[column, row].ToString("d" + charsPerTile.ToString()) + (column < tilemap.Width - 1 ? "," : "");
			}
			mapItem.AddChildValue(IDENTIFIER_TILE_ROW, rowString.Trim());
		}
	}
}
