/*
 * Reads and writes a Tileset's per-tile properties in the DataItem format, as one TILE section per
 * tile naming its TILE_INDEX. The file, stream and string entry points all pass through
 * LoadTilesetFromDataItem or SaveTilesetToDataItem.
 */
using GalaxyReimagined.Files;
using System.Collections.Generic;
using System.IO;

namespace GalaxyReimagined.Tilemaps;
internal static class TilesetFile {
	public const string IDENTIFIER_TILE_SECTION = "TILE";
	public const string IDENTIFIER_TILE_INDEX = "TILE_INDEX";

	public static void LoadTilesetFromFile(string filename, Tileset tileset) {
		DataItem dataItem = DataItemReader.LoadFromFile(filename);
		LoadTilesetFromDataItem(dataItem, tileset);
	}

	public static void LoadTilesetFromStream(Stream stream, Tileset tileset) {
		DataItem dataItem = DataItemReader.LoadFromStream(stream);
		LoadTilesetFromDataItem(dataItem, tileset);
	}

	public static void LoadTilesetFromStrings(IEnumerable<string> strings, Tileset tileset) {
		DataItem dataItem = DataItemReader.LoadFromStrings(strings);
		LoadTilesetFromDataItem(dataItem, tileset);
	}

	public static void LoadTilesetFromDataItem(DataItem dataItem, Tileset tileset) {
		foreach(DataItem tileItem in dataItem.GetChildren(IDENTIFIER_TILE_SECTION)) {
			// A missing TILE_INDEX defaults to tile 0. Repeated indices overwrite one another, so
			// the last section wins. An index outside the tileset throws.
			int tileIndex = tileItem.GetChildValueInt(IDENTIFIER_TILE_INDEX, 0);
			KeenTileInfo info = tileset.LoadTileInfoFromDataItem(tileItem);
			tileset.SetTileInfo(tileIndex, info);
		}
	}

	public static void SaveTilesetToFile(string filename, Tileset tileset) {
		DataItem dataItem = new();
		SaveTilesetToDataItem(dataItem, tileset);
		DataItemWriter.SaveToFile(filename, dataItem);
	}

	public static void SaveTilesetToStream(Stream stream, Tileset tileset) {
		DataItem dataItem = new();
		SaveTilesetToDataItem(dataItem, tileset);
		DataItemWriter.SaveToStream(stream, dataItem);
	}

	public static List<string> SaveTilesetToStrings(Tileset tileset) {
		DataItem dataItem = new();
		SaveTilesetToDataItem(dataItem, tileset);
		return DataItemWriter.SaveToStrings(dataItem);
	}

	public static void SaveTilesetToDataItem(DataItem dataItem, Tileset tileset) {
		for(int i = 0; i < tileset.TileCount; i++) {
			// Tiles without stored info are skipped. A tile whose info is all defaults is still
			// written, as a section holding only its index.
			if(!tileset.TileHasInfo(i)) {
				continue;
			}
			DataItem tileItem = dataItem.AddChildSectionDataItem(IDENTIFIER_TILE_SECTION);
			tileItem.SetChildValueInt(IDENTIFIER_TILE_INDEX, i);
			tileset.SaveTileInfoToDataItem(tileItem, tileset.GetTileInfo(i));
		}
	}
}
