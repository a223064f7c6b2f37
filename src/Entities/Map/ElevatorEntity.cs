using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;

namespace GalaxyReimagined.Entities.Map
{
	internal class ElevatorEntity : BaseEntity
	{
		public override bool SuspendWhenOutsideView => false;

		public int MatchIndex;

		public virtual string SoundEffect => "data/sound/elevator.ogg";
		/// <summary>
		/// -1 means idle and 0 or more means animating. -2 marks a finished run; it fails the &gt;=
		/// 0 check, so updates stop until the next collision resets it.
		/// </summary>
		private int _ActivationFrame = -1;
		private BaseBehavior _OldKeenBehavior;
		private readonly List<int> _TileChangeAmounts = new List<int>();
		private bool _EndingActivation;
		private const int UPDATE_TILES_FREQUENCY = 6;

		public ElevatorEntity(ViewManager viewManager, BaseView view) : base(viewManager, view)
		{
		}

		/// <summary>
		/// The trigger strip is four 8-pixel tiles wide and one pixel tall.
		/// </summary>
		public override Rectangle CollisionRectangle => new Rectangle(0, 0, 8 * 4, 1);

		protected override void DoUpdate()
		{
			base.DoUpdate();
			if (_ActivationFrame >= 0)
			{
				// One tile step is taken every 6 frames.
				if (_ActivationFrame % UPDATE_TILES_FREQUENCY == 0)
				{
					// Tiles belonging to this elevator are marked by icons whose value is
					// MatchIndex + 192.
					IEnumerable<Point> sectionMatchTilePositions = ((GameplayView)View).Level.Icons.Where(icon => (int)icon.Value == MatchIndex + 192).Select(icon => icon.Position);
					Tilemap tilemap = ((GameplayView)View).Level.Layers[(int)TilemapLayerIndex.Front];

					//Check to see if these tiles are changeable from this direction. If not, we're at the end of the loop.
					if (!_EndingActivation)
					{
						//Check all the tiles in the "match-tile" section of the level.
						IEnumerable<Point> sectionChangeableTilePositions = sectionMatchTilePositions.Where((Point tp) => tilemap.GetTileInfo(tp.X, tp.Y).SwitchNextTile != 0);
						//Begin by looking for a "next" tile from the first match tile.
						int tileChange = 0;

						//If there is at least one valid tile, grab the "next" tile from it.
						if (sectionChangeableTilePositions.Any())
						{
							Point firstTile = sectionChangeableTilePositions.First();
							// The next tile becomes an index offset. For example, a next tile of
							// 120 on tile 118 gives +2, which is applied to every changeable tile.
							tileChange = tilemap.GetTileInfo(firstTile.X, firstTile.Y).SwitchNextTile;
							if (tileChange != 0)
								//Once that's found, convert it to an offset from the current tile.
								tileChange -= tilemap.GetTileIndex(firstTile.X, firstTile.Y);
						}

						//If there were no valid tiles, end the elevator activation animation.
						if (tileChange == 0)
						{
							// When nothing more can change, Keen is moved to the other elevator
							// with the same MatchIndex. The sound comes from that elevator, or
							// from this one if there is no partner.
							ElevatorEntity elevator = Parent.Children.FirstOrDefault(c => c != this && c is ElevatorEntity e && e.MatchIndex == MatchIndex) as ElevatorEntity;
							if (elevator != null)
							{
								// The X offset is half the 32-pixel width times 64 internal units
								// (1024), which centers Keen. Y drops by 1024.
								Keen.InternalPosition = new Point(elevator.InternalPosition.X + ((CollisionRectangle.Width / 2) * POSITION_FACTOR), elevator.InternalPosition.Y + 1024);
								if (elevator.SoundEffect != "")
									ViewManager.AudioManager.Sound.PlaySound(elevator.SoundEffect, 0);
							}
							else
							{
								if (SoundEffect != "")
									ViewManager.AudioManager.Sound.PlaySound(SoundEffect, 0);
							}
							_EndingActivation = true;
						}
						else
						{
							// Offsets are stacked so the reverse phase undoes them last-in,
							// first-out.
							_TileChangeAmounts.Add(tileChange);

							//Go through all the "match" tiles and switch them with their alternate tiles.
							foreach (Point tp in sectionMatchTilePositions)
							{
								if (tilemap.GetTileInfo(tp.X, tp.Y).SwitchNextTile != 0)
									tilemap.TileIndices[tp.X, tp.Y] += tileChange;
							}
						}
					}
					else if (_TileChangeAmounts.Count == 0)
					{
						// Keen's behavior is only restored after every recorded step has been
						// undone.
						Keen.Behavior = _OldKeenBehavior;
						_OldKeenBehavior = null;
						_ActivationFrame = -2;
					}
					else
					{
						int change = _TileChangeAmounts[^1];
						_TileChangeAmounts.RemoveAt(_TileChangeAmounts.Count - 1);

						//Go through all the "match" tiles and switch them back to their original tiles.
						foreach (Point tp in sectionMatchTilePositions)
						{
							// Only tiles whose previous tile links forward to the current one are
							// reverted, so tiles that never advanced are left alone.
							if (ViewManager.Tileset.GetTileInfo(tilemap.TileIndices[tp.X, tp.Y] - change).SwitchNextTile == tilemap.TileIndices[tp.X, tp.Y])
								tilemap.TileIndices[tp.X, tp.Y] -= change;
						}
					}
				}
				_ActivationFrame++;
			}
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			// IgnoreMapWarpIndex stops the paired elevator with the same MatchIndex from
			// triggering again as Keen lands on it.
			if (Keen.IsMapKeen && Keen.IgnoreMapWarpIndex != MatchIndex && IsCollidingWith(Keen))
			{
				_ActivationFrame = 0;
				_OldKeenBehavior = Keen.Behavior;
				_EndingActivation = false;
				Keen.IgnoreMapWarpIndex = MatchIndex;
				Keen.Behavior = Keen.CreateMapForceStandBehavior();
				if (SoundEffect != "")
					ViewManager.AudioManager.Sound.PlaySound(SoundEffect, 0);
			}

			return base.CheckCollisions(isFinalCheck);
		}
	}
}
