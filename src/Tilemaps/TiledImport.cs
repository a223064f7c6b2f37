/*
 * Imports one tile layer of a Tiled XML map into a Tilemap. LoadTiledMap reads the map's width and
 * height, resizes the tilemap, and collects the firstgid of each tileset. It then finds the layer
 * whose id matches and parses that layer's comma-separated data. Tiled's global ids are rebased to
 * indices within a single tileset by subtracting that tileset's firstgid. GetTiledMapLayerCount
 * reports how many layer elements the map has.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace GalaxyReimagined.Tilemaps;
internal static class TiledImport {
	/// <summary>
	/// Loads a tilemap from Tiled.
	/// </summary>
	/// <param name="filename">The name of the Tiled map file.</param>
	/// <param name="layer">The layer of the Tiled map that should be loaded.</param>
	/// <param name="tilemap">The tilemap to load into.</param>
	public static void LoadTiledMap(string filename, int layer, Tilemap tilemap) {
		XmlDocument xmlDoc = new();
		xmlDoc.Load(filename);
		XmlNode node = (xmlDoc.DocumentElement ?? throw new InvalidDataException()).SelectSingleNode("/map")!;
		XmlAttributeCollection? attributes = node?.Attributes;
		if(node is null || attributes is null) {
			throw new InvalidDataException();
		}

		if(attributes.GetNamedItem("width") is not XmlNode widthNode || attributes.GetNamedItem("height") is not XmlNode heightNode) {
			throw new InvalidDataException();
		}
		if(!int.TryParse(widthNode.Value, out int width)) {
			throw new InvalidDataException();
		}
		if(!int.TryParse(heightNode.Value, out int height)) {
			throw new InvalidDataException();
		}
		// Contents are not preserved and the new array is zero-filled. If no matching layer or
		// data is found below, the map is left all zeros at the new size.
		tilemap.SetSize(width, height, false);
		if(width == 0 || height == 0) {
			return;
		}

		// Gather tilesets.
		List<int> tilesetStarts = [];
		List<string> tilesetFilenames = [];
		XmlNodeList? tilesetNodes = node!.SelectNodes("tileset");
		if(tilesetNodes is null) {
			// When SelectNodes yields no list, a single tileset starting at 1 is assumed.
			tilesetStarts.Add(1);
		}
		else {
			foreach(object o in tilesetNodes) {
				if(o is not XmlElement tilesetElement) {
					continue;
				}
				XmlAttributeCollection? tilesetAttributes = tilesetElement.Attributes;
				if(tilesetAttributes is null) {
					continue;
				}
				if(tilesetAttributes.GetNamedItem("firstgid") is not XmlNode firstGidNode) {
					continue;
				}
				if(int.TryParse(firstGidNode.Value, out int firstGid)) {
					tilesetStarts.Add(firstGid);
				}
				if(tilesetAttributes.GetNamedItem("source") is not XmlNode sourceFileNode) {
					tilesetFilenames.Add("");
				}
				else {
					tilesetFilenames.Add(sourceFileNode.Value ?? "");
				}
			}
		}

		// Get the layer.
		XmlNodeList? layerList = node.SelectNodes("layer");
		XmlElement? layerElement = null;
		if(layerList is not null) {
			foreach(object o in layerList) {
				if(o is not XmlElement candidateLayerElement) {
					continue;
				}
				XmlAttributeCollection? candidateLayerAttributes = candidateLayerElement.Attributes;
				if(candidateLayerAttributes is null) {
					continue;
				}
				if(candidateLayerAttributes.GetNamedItem("id") is not XmlNode candidateIdNode) {
					continue;
				}
				// The layer is matched by its id attribute, not by its position. If several layers
				// share the id, the last one wins.
				if(int.TryParse(candidateIdNode.Value, out int candidateId) && candidateId == layer) {
					layerElement = candidateLayerElement;
				}
			}
		}
		if(layerElement is null) {
			return;
		}

		if(layerElement.SelectSingleNode("data") is not XmlNode dataNode) {
			return;
		}
		// Expects CSV-encoded data. CRLF pairs are removed and int.Parse throws on any other
		// encoding or stray text.
		int[] tileIndexes = dataNode.InnerText.Replace("\r\n", "").Trim().Split(',').Select(s => int.Parse(s)).ToArray();
		// A value that equals some tileset's firstgid is treated like 0, as an empty cell. If
		// every cell is like that, the grid is cleared and the tileset checks below are skipped.
		if(tileIndexes.All(i => i == 0 || tilesetStarts.Contains(i))) {
			for(int y = 0; y < height; y++) {
				for(int x = 0; x < width; x++) {
					tilemap.TileIndices[x, y] = 0;
				}
			}
			return;
		}
		IOrderedEnumerable<int> orderedTileIndices = tileIndexes.Where(i => i != 0 && !tilesetStarts.Contains(i)).Order();
		int lowestIndex = orderedTileIndices.First();
		int highestIndex = orderedTileIndices.Last();
		// Finds the tileset that holds the smallest and the largest used id. With starts 1 and 65
		// and ids 3 and 70, the starts differ and the layer is rejected. With only ids 66 to 70,
		// both resolve to 65 and id 70 becomes index 5.
		int lowestTilesetStart = tilesetStarts.Where(i => i <= lowestIndex).Order().Last();
		int highestTilesetStart = tilesetStarts.Where(i => i <= highestIndex).Order().Last();
		if(lowestTilesetStart != highestTilesetStart) {
			throw new InvalidDataException("Layer uses multiple tilesets");
		}
		int currentIndex = 0;
		for(int y = 0; y < height; y++) {
			for(int x = 0; x < width; x++) {
				// Data is read row by row, with x varying fastest. Fewer than width*height values
				// throws IndexOutOfRangeException.
				if(tileIndexes[currentIndex] == 0 || tilesetStarts.Contains(tileIndexes[currentIndex])) {
					tilemap.TileIndices[x, y] = 0;
				}
				else {
					tilemap.TileIndices[x, y] = tileIndexes[currentIndex] - lowestTilesetStart;
				}
				currentIndex++;
			}
		}
	}

	/// <summary>
	/// Returns the number of layers in a Tiled file that can be imported.
	/// </summary>
	/// <param name="filename">The name of the Tiled map file.</param>
	/// <returns>The layer count of the Tiled map.</returns>
	public static int GetTiledMapLayerCount(string filename) {
		XmlDocument xmlDoc = new();
		xmlDoc.Load(filename);
		XmlNode node = (xmlDoc.DocumentElement ?? throw new InvalidDataException()).SelectSingleNode("/map")!;
		XmlAttributeCollection? attributes = node?.Attributes;
		if(node is null || attributes is null) {
			throw new InvalidDataException();
		}

		// Get layers.
		XmlNodeList? layerList = node.SelectNodes("layer");
		// Counts the map's direct layer children. LoadTiledMap selects by the id attribute, not by
		// this count.
		return layerList?.Count ?? 0;
	}
}
