/*
 * A device that starts intact and breaks when shrapnel from a sibling ShikadiMineShrapnelEntity
 * touches it, then runs a countdown whose length depends on difficulty. When the countdown reaches
 * zero it turns its behavior's timer into a repeating volley of QEDExplosionEntity instances
 * around the camera, which kill Keen on contact. Breaking also removes every sibling
 * LindseyEntity, queues nearby tiles for solidity regeneration and can apply a switch.
 * QEDTimerEntity reads Broken and CountdownSeconds to display the remaining time.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.EnemiesK5;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace GalaxyReimagined.Entities.Game
{
	internal class QEDEntity : BaseEntity
	{
		const string ANIMATION_ACTIVE = "Active";
		const string ANIMATION_BROKEN = "Broken";
		/// <summary>
		/// Durations are counted in updates; the timer loses one per update while broken.
		/// </summary>
		const int COUNTDOWN_DURATION_EASY = 16200;
		const int COUNTDOWN_DURATION_NORMAL = 10800;
		const int COUNTDOWN_DURATION_HARD = 9000;
		const int EXPLOSION_COUNT_CANNOT_HIT_KEEN = 48;

		const int MINIMUM_CANNOT_HIT_DISTANCE = 24;
		const int MAXIMUM_MUST_HIT_DISTANCE = 12;
		const int EXPLOSION_FREQUENCY = 20;
		const int SIMULTANEOUS_EXPLOSION_COUNT = 3;

		public int CountdownTimer;
		/// <summary>
		/// With -1 no switch is applied when the device breaks.
		/// </summary>
		public int SwitchIndex = -1;
		private bool _StartedExplosions;
		private int _ExplosionCount;
		private static readonly Point EXPLOSION_OFFSET = new(0, -21);

		/// <summary>
		/// Once broken it keeps updating off screen, so the countdown and explosions still run.
		/// </summary>
		public override bool SuspendWhenOutsideView => !Broken;

		public bool Broken { get; private set; }

		/// <summary>
		/// Rounds remaining frames up to whole seconds: a timer of 1 to FRAMES_PER_SECOND frames
		/// shows 1, and one frame more shows 2.
		/// </summary>
		public int CountdownSeconds => (CountdownTimer - 1).DivideAlwaysDown(Constants.FRAMES_PER_SECOND) + 1;

		protected override int RenderPriority => base.RenderPriority + 1;

		public override bool ApplyClipping => false;

		public QEDEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, $"{DATA_SPRITES}/qed.txt")
		{
			Behavior = new IdleBehavior(this, ANIMATION_ACTIVE, 0);

			int countdownDuration = Difficulty switch
			{
				GameDifficulty.Easy => COUNTDOWN_DURATION_EASY,
				GameDifficulty.Normal => COUNTDOWN_DURATION_NORMAL,
				GameDifficulty.Hard => COUNTDOWN_DURATION_HARD,
				_ => COUNTDOWN_DURATION_NORMAL,
			};

			CountdownTimer = countdownDuration;
		}

		protected override void DoUpdate()
		{
			 base.DoUpdate();

			if (Broken)
			{
				if (CountdownTimer > 0)
				{
					// Sounds once every 120 frames, halfway through each period.
					if (CountdownTimer % 120 == 60)
					{
						ViewManager.AudioManager.Sound.PlaySound($"{DATA_SOUND}/timer_alarm.ogg", 0, 1.0f);
					}
					CountdownTimer--;
				}
				else if (!_StartedExplosions)
				{
					// The explosion timer is armed only once; _StartedExplosions stops later
					// updates from resetting it.
					Behavior.TimerDuration = EXPLOSION_FREQUENCY;
					Behavior.OnTimer = HandleExplosionTimer;
					_StartedExplosions = true;
				}
			}
		}

		private BehaviorEventResult HandleExplosionTimer()
		{
			Point cameraPosition = View.ScrollEntity.Position;

			for (int i = 0; i < SIMULTANEOUS_EXPLOSION_COUNT; i++)
			{
				Point explosionPosition;

				// While Keen is at a door, the first explosion of each volley lands within 12
				// units of his position, raised by half his collision height.
				if (Keen.IsInteractingWithDoor && i == 0)
				{
					explosionPosition = Keen.Position + new Point(Randomizer.GetRandomValue(-MAXIMUM_MUST_HIT_DISTANCE, MAXIMUM_MUST_HIT_DISTANCE), Randomizer.GetRandomValue(-MAXIMUM_MUST_HIT_DISTANCE, MAXIMUM_MUST_HIT_DISTANCE)) - new Point(0, Keen.AbsoluteCollisionRectangle.Height / 2);
				}
				else
				{
					do
					{
						// Other explosions fall in a 212 by 132 box around the scroll entity; for
						// the first 48 explosions a spot within 24 units of Keen on either axis is
						// rerolled, so it must be at least 24 away on both.
						explosionPosition = cameraPosition + new Point(Randomizer.GetRandomValue(-106, 106), Randomizer.GetRandomValue(-66, 66));
					}
					while (_ExplosionCount < EXPLOSION_COUNT_CANNOT_HIT_KEEN && (Math.Abs(explosionPosition.X - Keen.Position.X) < MINIMUM_CANNOT_HIT_DISTANCE || Math.Abs(explosionPosition.Y - Keen.Position.Y) < MINIMUM_CANNOT_HIT_DISTANCE));
				}

				QEDExplosionEntity explosion = new(ViewManager, View)
				{
					Position = explosionPosition
				};
				explosion.SetParent(Parent, true);
				_ExplosionCount++;
			}

			ViewManager.AudioManager.Sound.PlaySound("data/sound/shikadi_mine_explode.ogg", 0, 1.0f);
			Behavior.TimerDuration = EXPLOSION_FREQUENCY;

			return BehaviorEventResult.Continue;
		}

		/// <summary>
		/// Takes the breakingOnLoad path: broken state, tile regeneration and Lindsey removal,
		/// without the explosion, sounds or switch.
		/// </summary>
		public void Break()
		{
			InternalBreak(true);
		}

		private void InternalBreak(bool breakingOnLoad)
		{
			Behavior = new IdleBehavior(this, ANIMATION_BROKEN, 0);
			Broken = true;

			// Force the tilemap(s) to regenerate properly
			Point tilePosition = AbsoluteCollisionRectangle.Location;
			// The collision rectangle's top-left tile, plus its right, lower and diagonal
			// neighbours, is queued for regeneration.
			tilePosition.X = tilePosition.X.DivideAlwaysDown(Tileset.TILE_SIZE);
			tilePosition.Y = tilePosition.Y.DivideAlwaysDown(Tileset.TILE_SIZE);

			((GameplayView)View).NeedRegenerateSolidityMapTiles.AddRange(new Point[] {
				tilePosition,
				tilePosition + new Point(0, 1),
				tilePosition + new Point(1, 0),
				tilePosition + new Point(1, 1)
			});

			foreach (LindseyEntity lindsey in Parent.Children.Where(e => e is LindseyEntity))
			{
				lindsey.Remove = true;
			}

			if (!breakingOnLoad)
			{
				QEDExplosionEntity explosion = new(ViewManager, View)
				{
					Position = Position + EXPLOSION_OFFSET
				};
				explosion.SetParent(Parent, true);

				ViewManager.AudioManager.Sound.PlaySound($"{DATA_SOUND}/shikadi_mine_explode.ogg", 0, 1.0f);
				ViewManager.AudioManager.Sound.PlaySound($"{DATA_SOUND}/fuse_break.ogg", 0, 1.0f);

				if (SwitchIndex >= 0)
				{
					((GameplayView)View).ApplySwitch(SwitchIndex);
				}
			}
		}

		protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
		{
			// A broken device skips both the shrapnel check and the base collision handling.
			if (Broken)
				return BehaviorEventResult.Continue;

			// Slightly inflate the rectangle to ensure that shrapnel colliding with our shadow will break the QED
			Rectangle shrapnelRect = AbsoluteCollisionRectangle;
			// Each side grows by 2, so width and height grow by 4.
			shrapnelRect.Inflate(2, 2);

			if (Parent.Children.Any(e => e is ShikadiMineShrapnelEntity shrapnel && shrapnelRect.Intersects(shrapnel.AbsoluteCollisionRectangle)))
			{
				InternalBreak(false);
			}

			return base.CheckCollisions(isFinalCheck);
		}
	}
}
