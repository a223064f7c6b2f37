/*
 * Describes a tile sheet cut into 16-pixel tiles and holds optional per-tile properties, indexed
 * in reading order across the sheet. It also builds the TilesFront texture, which keeps only the
 * foreground part of each tile. Properties are read from and written to DataItem sections, and
 * only non-default values are saved. GetTileRect converts an index into the source rectangle used
 * for drawing.
 */
using GalaxyReimagined.Files;
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GalaxyReimagined.Tilemaps;
internal class Tileset {
	public const int TILE_SIZE = 16;
	private const string IDENTIFIER_TILE_SOLIDITY = "SOLIDITY";
	private const string IDENTIFIER_TILE_SHAPE = "SHAPE";
	private const string IDENTIFIER_FOREGROUND_SHAPE = "FOREGROUND_SHAPE";
	private const string IDENTIFIER_TILE_SPECIAL = "SPECIAL";
	private const string IDENTIFIER_DISPLAY_IN_FRONT = "DISPLAY_IN_FRONT";
	private const string IDENTIFIER_TILE_ANIMATION_DELAY = "ANIMATION_DELAY";
	private const string IDENTIFIER_TILE_ANIMATION_NEXT_TILE = "ANIMATION_NEXT_TILE";
	private const string IDENTIFIER_TILE_SWITCH_NEXT_TILE = "SWITCH_NEXT_TILE";

	public readonly Texture2D Tiles;
	public readonly Texture2D TilesFront;
	public readonly int TilesPerRow;
	public readonly int TileCount;
	/// <summary>
	/// A null entry means the tile has no stored properties. GetTileInfo then returns a fresh
	/// default instance. Any index outside 0 to TileCount-1 throws.
	/// </summary>
	private readonly KeenTileInfo?[] _TileInfo;

	public int TileSize => TILE_SIZE;

	public Tileset(Texture2D tiles, Texture2D tilesFront) {
		this.Tiles = tiles;
		this.TilesFront = tilesFront;
		// Integer division drops partial tiles at the right and bottom edges. A 260x100 sheet
		// gives 16 tiles per row, 6 rows and 96 tiles.
		this.TilesPerRow = tiles.Width / TILE_SIZE;
		this.TileCount = this.TilesPerRow * (tiles.Height / TILE_SIZE);
		this._TileInfo = new KeenTileInfo?[this.TileCount];
	}

	public KeenTileInfo GetTileInfo(int tileIndex) {
		return this._TileInfo[tileIndex] ?? new();
	}

	public bool TileHasInfo(int tileIndex) {
		return this._TileInfo[tileIndex] is not null;
	}

	public void SetTileInfo(int tileIndex, KeenTileInfo? info) {
		this._TileInfo[tileIndex] = info;
	}

	public Rectangle GetTileRect(int tileIndex) {
		int tilesY = tileIndex / this.TilesPerRow;
		// With 16 tiles per row, index 37 is in row 2, column 5, giving a rectangle at (80, 32).
		return new(tileIndex % this.TilesPerRow * this.TileSize, tilesY * TILE_SIZE, this.TileSize, this.TileSize);
	}

	private Func<int, int, bool> GetValidateConditionForForegroundShape(TileForeground foregroundShape) {
		// Halves split at 8 pixels in tile-local coordinates, so y < 8 is the top half.
		const int halfWidth = TILE_SIZE / 2;
		return foregroundShape switch {
			TileForeground.None => (x, y) => false,
			TileForeground.All => (x, y) => true,
			TileForeground.LeftHalf => (x, y) => x < halfWidth,
			TileForeground.RightHalf => (x, y) => x >= halfWidth,
			TileForeground.TopHalf => (x, y) => y < halfWidth,
			TileForeground.BottomHalf => (x, y) => y >= halfWidth,
			_ => throw new NotImplementedException(),
		};
	}
	/// <summary>
	/// Copies the pixels of Tiles, makes every pixel outside each tile's foreground shape
	/// transparent, and writes the result into TilesFront. Tiles marked All keep every pixel and
	/// tiles marked None are fully cleared. Tile properties must be loaded first.
	/// </summary>
	public void GenerateFrontTiles() {
		Color[,] colors = Tiles.Texture2DToArray();
		for(int tile = 0; tile < this.TileCount; tile++) {
			KeenTileInfo info = this.GetTileInfo(tile);
			if(info.ForegroundShape == TileForeground.All) {
				continue;
			}
			Func<int, int, bool> validateCondition = this.GetValidateConditionForForegroundShape(info.ForegroundShape);
			Rectangle textureLocation = this.GetTileRect(tile);
			for(int y = 0; y < TILE_SIZE; y++) {
				for(int x = 0; x < TILE_SIZE; x++) {
					if(info.ForegroundShape == TileForeground.None || !validateCondition(x, y)) {
						colors[x + textureLocation.X, y + textureLocation.Y] = Color.Transparent;
					}
				}
			}
		}
		colors.ArrayToTexture2D(this.TilesFront);
	}

	public KeenTileInfo LoadTileInfoFromDataItem(DataItem dataItem) {
		KeenTileInfo result = new() {
			Solidity = dataItem.GetChildValueEnum(IDENTIFIER_TILE_SOLIDITY, TileSolidity.NonSolid),
			SolidityShape = dataItem.GetChildValueEnum(IDENTIFIER_TILE_SHAPE, TileShape.Normal),
			Special = dataItem.GetChildValueEnum(IDENTIFIER_TILE_SPECIAL, TileSpecial.None),
			ForegroundShape = dataItem.GetChildValueEnum(IDENTIFIER_FOREGROUND_SHAPE, TileForeground.None),
			AnimationTime = dataItem.GetChildValueInt(IDENTIFIER_TILE_ANIMATION_DELAY, 0),
			AnimationNextTile = dataItem.GetChildValueInt(IDENTIFIER_TILE_ANIMATION_NEXT_TILE, 0),
			SwitchNextTile = dataItem.GetChildValueInt(IDENTIFIER_TILE_SWITCH_NEXT_TILE, 0),
		};
		// A DISPLAY_IN_FRONT key, whatever its value, turns a tile with no foreground shape into a
		// fully foreground tile.
		if(result.ForegroundShape == TileForeground.None && dataItem.GetChildExists(IDENTIFIER_DISPLAY_IN_FRONT)) {
			result.ForegroundShape = TileForeground.All;
		}
		return result;
	}

	/// <summary>
	/// Writes only values that differ from the load defaults, so a save followed by a load restores
	/// the same info. DISPLAY_IN_FRONT is never written, and a foreground shape of All is saved as
	/// FOREGROUND_SHAPE.
	/// </summary>
	public void SaveTileInfoToDataItem(DataItem dataItem, KeenTileInfo tileInfo) {
		if(tileInfo.Solidity != TileSolidity.NonSolid) {
			dataItem.SetChildValueEnum(IDENTIFIER_TILE_SOLIDITY, tileInfo.Solidity);
		}
		if(tileInfo.SolidityShape != TileShape.Normal) {
			dataItem.SetChildValueEnum(IDENTIFIER_TILE_SHAPE, tileInfo.SolidityShape);
		}
		if(tileInfo.Special != TileSpecial.None) {
			dataItem.SetChildValueEnum(IDENTIFIER_TILE_SPECIAL, tileInfo.Special);
		}
		if(tileInfo.ForegroundShape != TileForeground.None) {
			dataItem.SetChildValueEnum(IDENTIFIER_FOREGROUND_SHAPE, tileInfo.ForegroundShape);
		}
		if(tileInfo.AnimationTime > 0) {
			dataItem.SetChildValueInt(IDENTIFIER_TILE_ANIMATION_DELAY, tileInfo.AnimationTime);
			// The next animation tile is stored only when the delay is positive, and loads as 0
			// otherwise.
			dataItem.SetChildValueInt(IDENTIFIER_TILE_ANIMATION_NEXT_TILE, tileInfo.AnimationNextTile);
		}
		if(tileInfo.SwitchNextTile > 0) {
			dataItem.SetChildValueInt(IDENTIFIER_TILE_SWITCH_NEXT_TILE, tileInfo.SwitchNextTile);
		}
	}
}
