/*
 * Runs a hovering enemy that drifts toward Keen, bobs up and down and now and then throws a
 * fireball. The oscillation behavior is the active one, and its OnUpdate steps a separate walk
 * behavior for horizontal movement. Before that step it shifts the entity down by the hover
 * height, so the walk's ground checks see the floor underneath. A throw swaps in an idle behavior
 * that keeps the oscillation running in its post update and restores the oscillation when the
 * throw animation ends. Keen dies on contact, and his shots that hit are destroyed without any
 * other effect.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System;

namespace GalaxyReimagined.Entities.EnemiesK4;

internal class BerkeloidEntity : GameEnemy
{
	private const int OSCILLATE_AMPLITUDE = 512;

	private const int OSCILLATE_DURATION = 180;

	private const int MOVEMENT_SPEED = 16;

	private const int RECALCULATE_DIRECTION_FREQUENCY = 75;

	private const int RECALCULATE_MINIMUM_DISTANCE = 1536;

	private const int FIREBALL_CHANCE_NORMAL = 320;

	private const int FIREBALL_CHANCE_HARD = 240;

	private const string ANIMATION_MOVE = "Move";

	private const string ANIMATION_THROW = "Throw";

	private static readonly Point FIREBALL_OFFSET = new Point(1280, -1280);

	/// <summary>
	/// The active behavior while not throwing. During a throw it is still stepped through the throw
	/// behavior's OnPostUpdate.
	/// </summary>
	private OscillateBehavior _Oscillation;

	/// <summary>
	/// Never assigned to Behavior. It is only stepped from HandleOscillateUpdate, and its momentum
	/// and animation direction decide which way the entity faces and throws.
	/// </summary>
	private WalkBehavior _Movement;

	/// <summary>
	/// Keeps each throw animation to a single fireball.
	/// </summary>
	private bool _HasThrown;

	public BerkeloidEntity(ViewManager viewManager, BaseView view)
		: base(viewManager, view, "data/sprites/berkeloid.txt")
	{
		_Oscillation = CreateOscillateBehavior();
		_Movement = CreateMoveBehavior();
		Behavior = _Oscillation;
	}

	private OscillateBehavior CreateOscillateBehavior()
	{
		return new OscillateBehavior(this, ANIMATION_MOVE, 2)
		{
			Amplitude = new Point(0, OSCILLATE_AMPLITUDE),
			CycleDuration = new Point(0, OSCILLATE_DURATION),
			OnUpdate = HandleOscillateUpdate,
			OnPostUpdate = delegate
			{
				// Faces the bobbing animation along the walk's momentum sign, so zero momentum
				// gives direction 0.
				_Oscillation.SetAnimationDirection(Math.Sign(_Movement.Momentum));
				return BehaviorEventResult.Continue;
			}
		};
	}

	private BehaviorEventResult HandleOscillateUpdate()
	{
		// During a throw, Behavior is the throw behavior, so the bobbing continues but horizontal
		// movement and new throws are skipped.
		if (Behavior != _Oscillation)
		{
			return BehaviorEventResult.Continue;
		}
		// Easy never throws. Normal has a one-in-320 chance per update and Hard a one-in-240
		// chance.
		if ((base.Difficulty == UserData.GameDifficulty.Normal && Randomizer.GetOneInXChance(FIREBALL_CHANCE_NORMAL)) || (base.Difficulty == UserData.GameDifficulty.Hard && Randomizer.GetOneInXChance(FIREBALL_CHANCE_HARD)))
		{
			ThrowFireball();
			return BehaviorEventResult.TerminateAndUpdateAgain;
		}
		// The shift is undone right after the walk update. A hover height of -1, meaning no ground
		// was found, moves it up one unit for that step instead.
		int hoverHeight = GetHoverHeight();
		InternalPosition = new Point(InternalPosition.X, InternalPosition.Y + hoverHeight);
		BehaviorEventResult result = _Movement.Update();
		InternalPosition = new Point(InternalPosition.X, InternalPosition.Y - hoverHeight);
		return result;
	}

	private WalkBehavior CreateMoveBehavior()
	{
		return new WalkBehavior(this, ANIMATION_MOVE, animationAppendDirection: true)
		{
			TimerDuration = 1,
			OnTimer = HandleMoveTimer,
			FallbackDirection = Randomizer.GetRandomSign()
		};
	}

	private BehaviorEventResult HandleMoveTimer()
	{
		// It only retargets when Keen is more than 1536 units away horizontally, so near Keen it
		// keeps its current heading.
		if (Math.Abs(Keen.InternalPosition.X - InternalPosition.X) > RECALCULATE_MINIMUM_DISTANCE)
		{
			_Movement.Momentum = MOVEMENT_SPEED * Math.Sign(Keen.InternalPosition.X - InternalPosition.X);
		}
		// If no heading has been chosen yet, it uses the random fallback direction fixed when the
		// walk was created.
		if (_Movement.Momentum == 0)
		{
			_Movement.Momentum = MOVEMENT_SPEED * _Movement.FallbackDirection;
		}
		_Movement.TimerDuration = RECALCULATE_DIRECTION_FREQUENCY;
		return BehaviorEventResult.Continue;
	}

	private void ThrowFireball()
	{
		Behavior = CreateThrowBehavior();
		_HasThrown = false;
	}

	private IdleBehavior CreateThrowBehavior()
	{
		IdleBehavior idleBehavior = new IdleBehavior(this, ANIMATION_THROW, 2);
		idleBehavior.SetAnimationDirection(_Movement.AnimationDirection);
		idleBehavior.OnUpdate = HandleThrowUpdate;
		idleBehavior.OnAnimationEnd = delegate
		{
			Behavior = _Oscillation;
			return BehaviorEventResult.TerminateAndUpdateAgain;
		};
		idleBehavior.OnPostUpdate = _Oscillation.Update;
		return idleBehavior;
	}

	private BehaviorEventResult HandleThrowUpdate()
	{
		// The fireball is released only after the first frame of the throw animation, and only
		// once the sprite is actually showing that animation.
		if (!_HasThrown && SpriteInstance.FrameIndex > 0 && SpriteInstance.Animation == Behavior.AnimationName)
		{
			int facing = Math.Sign(_Movement.AnimationDirection.X);
			BerkeloidFireballEntity berkeloidFireballEntity = new BerkeloidFireballEntity(ViewManager, View, new Point(_Movement.AnimationDirection.X, 0));
			// The fireball starts 1280 units ahead in the facing direction and 1280 up. Facing
			// left, its X is the entity's X minus 1280.
			berkeloidFireballEntity.InternalPosition = new Point(InternalPosition.X + FIREBALL_OFFSET.X * facing, InternalPosition.Y + FIREBALL_OFFSET.Y);
			berkeloidFireballEntity.SetParent(base.Parent);
			PlaySound("data/sound/berkeloid_flame.ogg");
			_HasThrown = true;
		}
		return BehaviorEventResult.Continue;
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (IsCollidingWith(Keen))
		{
			Keen.Die(KeenDeathForceLevel.None, ignoreGodMode: false, KeenDeath.Normal);
		}
		DestroyAllCollidingKeenShots(playSound: true);
		return base.CheckCollisions(isFinalCheck);
	}

	private bool CanStandOn(Point location)
	{
		if (SolidityMap == null)
		{
			return false;
		}
		if (SolidityMap[location.X, location.Y] == TileSolidity.Solid)
		{
			return true;
		}
		if (SolidityMap[location.X, location.Y] == TileSolidity.Platform)
		{
			// A platform tile gives support only at a row that is a multiple of 16, or where the
			// row above is non-solid. In practice only its top surface holds the entity.
			if (Utils.ModuloPositive(location.Y, 16) != 0)
			{
				return SolidityMap[location.X, location.Y - 1] == TileSolidity.NonSolid;
			}
			return true;
		}
		return false;
	}

	private int GetHoverHeight()
	{
		if (CanStandOn(GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint).Location))
		{
			return 0;
		}
		// Scans downward one solidity row at a time, below 1024 units. The first test distance is
		// the gap to the next multiple of POSITION_FACTOR, and each further row adds
		// POSITION_FACTOR. The distance to the first row it can stand on is returned, or -1 if
		// none is found.
		int testHeight = POSITION_FACTOR - Utils.ModuloPositive(InternalPosition.Y, POSITION_FACTOR);
		int checkY = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint).Location.Y + 1;
		while (testHeight < 1024)
		{
			if (CanStandOn(new Point(GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint).Location.X, checkY)))
			{
				return testHeight;
			}
			testHeight += POSITION_FACTOR;
			checkY++;
		}
		if (CanStandOn(new Point(GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint).Location.X, checkY)))
		{
			return testHeight;
		}
		return -1;
	}
}
