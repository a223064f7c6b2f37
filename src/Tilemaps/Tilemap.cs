/*
 * Stores a grid of tile indices over a Tileset and draws the part that falls inside a view
 * rectangle. Per-tile properties come from the Tileset by index. Coordinates outside the grid read
 * as OutOfBoundsTileIndex. Animation keeps a tick counter per cell: UpdateAnimations advances it
 * and swaps in the tile's next animation tile. SwitchTile swaps in the switch target at once.
 */
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GalaxyReimagined.Tilemaps;
internal class Tilemap {
	public readonly Tileset Tileset;
	public int[,] TileIndices = new int[0, 0];
	/// <summary>
	/// Sized only by Prepare, never by SetSize. Prepare must run after the final resize and before
	/// UpdateAnimations or SwitchTile, or those calls index outside this array.
	/// </summary>
	private int[,] _AnimationFrame = new int[0, 0];
	public int OutOfBoundsTileIndex = 0;

	public int Width {
		get => TileIndices.GetLength(0);
		set => this.SetSize(value, this.Height);
	}
	public int Height {
		get => TileIndices.GetLength(1);
		set => this.SetSize(this.Width, value);
	}

	public Tilemap(Tileset tileset) {
		this.Tileset = tileset;
	}

	public void Render(SpriteBatch spriteBatch, Rectangle viewRegion, Func<KeenTileInfo, bool>? condition = null, bool frontSegment = false) {
		Point startTileCoordinate = this.GetTileCoordinateForPixel(viewRegion.Left, viewRegion.Top);
		// Both end tiles are inclusive and Right/Bottom lie one pixel past the view. A
		// 320-pixel-wide view at X=0 with 16-pixel tiles draws columns 0 to 20.
		Point endTileCoordinate = this.GetTileCoordinateForPixel(viewRegion.Right, viewRegion.Bottom);
		for(int tileY = startTileCoordinate.Y; tileY <= endTileCoordinate.Y; tileY++) {
			for(int tileX = startTileCoordinate.X; tileX <= endTileCoordinate.X; tileX++) {
				// The optional condition filters on tile properties, so callers can draw only some
				// kinds of tile in a pass.
				if(condition is not null && !condition(this.GetTileInfo(tileX, tileY))) {
					continue;
				}
				int tileIndex = this.GetTileIndex(tileX, tileY);
				Rectangle currentRectangle = new(tileX * this.Tileset.TileSize - viewRegion.X, tileY * this.Tileset.TileSize - viewRegion.Y, this.Tileset.TileSize, this.Tileset.TileSize);
				Rectangle tileRectangle = this.Tileset.GetTileRect(tileIndex);
				spriteBatch.Draw(frontSegment ? this.Tileset.TilesFront : this.Tileset.Tiles, currentRectangle, tileRectangle, Color.White);
			}
		}
	}

	public void SetSize(int width, int height, bool preserveContents = true) {
		int[,] old = this.TileIndices;
		this.TileIndices = new int[width, height];
		// Only the overlapping top-left region is copied. Cells added by growing the grid, or
		// every cell when preserveContents is false, start at 0.
		if(preserveContents) {
			for(int y = 0; y < Math.Min(old.GetLength(1), height); y++) {
				for(int x = 0; x < Math.Min(old.GetLength(0), width); x++) {
					this.TileIndices[x, y] = old[x, y];
				}
			}
		}
	}

	public int GetTileIndex(int x, int y) {
		if(x >= 0 && y >= 0 && x < this.Width && y < this.Height) {
			return this.TileIndices[x, y];
		}
		else {
			return this.OutOfBoundsTileIndex;
		}
	}

	public KeenTileInfo GetTileInfo(int x, int y) {
		if(x >= 0 && y >= 0 && x < this.Width && y < this.Height) {
			return this.Tileset.GetTileInfo(this.TileIndices[x, y]);
		}
		else {
			return this.Tileset.GetTileInfo(this.OutOfBoundsTileIndex);
		}
	}

	public Point GetTileCoordinateForPixel(int x, int y) {
		return new(Utils.DivideAlwaysDown(x, this.Tileset.TileSize), Utils.DivideAlwaysDown(y, this.Tileset.TileSize));
	}

	public int GetTileIndexAtPixel(int x, int y) {
		x = Utils.DivideAlwaysDown(x, this.Tileset.TileSize);
		y = Utils.DivideAlwaysDown(y, this.Tileset.TileSize);
		return this.GetTileIndex(x, y);
	}

	public KeenTileInfo GetTileInfoAtPixel(int x, int y) {
		x = Utils.DivideAlwaysDown(x, this.Tileset.TileSize);
		y = Utils.DivideAlwaysDown(y, this.Tileset.TileSize);
		return this.GetTileInfo(x, y);
	}

	public void Prepare() {
		this._AnimationFrame = new int[this.Width, this.Height];
	}

	public void UpdateAnimations() {
		for(int y = 0; y < this.Height; y++) {
			for(int x = 0; x < this.Width; x++) {
				KeenTileInfo info = this.GetTileInfo(x, y);
				if(info.AnimationTime > 0) {
					this._AnimationFrame[x, y]++;
					// With AnimationTime 3, the third call replaces the tile. The counter then
					// restarts and the new tile's own AnimationTime governs the next step.
					if(this._AnimationFrame[x, y] >= info.AnimationTime) {
						this.ApplyTileAnimation(x, y, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Performs no bounds check. Coordinates must lie inside the grid.
	/// </summary>
	public void SwitchTile(int tileX, int tileY) {
		this.ApplyTileAnimation(tileX, tileY, true);
	}

	private void ApplyTileAnimation(int tileX, int tileY, bool switched) {
		this._AnimationFrame[tileX, tileY] = 0;
		KeenTileInfo info = this.GetTileInfo(tileX, tileY);
		if(switched) {
			this.TileIndices[tileX, tileY] = info.SwitchNextTile;
		}
		else {
			this.TileIndices[tileX, tileY] = info.AnimationNextTile;
		}
	}
}
