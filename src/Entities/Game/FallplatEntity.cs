/*
 * A platform that sinks under gravity while Keen rides it and stops when its bottom point meets a
 * Block icon. Once it has stopped and Keen leaves, it rises at a fixed speed, but never above its
 * starting height. While Keen's bottom point touches its top edge, the platform carries him by the
 * distance it moved that update.
 */
using System.Linq;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game;

internal class FallplatEntity : BaseEntity
{
	private bool _HasHitBottom;

	//--------------------------------------------------------------------------
	// Constants
	//--------------------------------------------------------------------------

	private const string FALLPLAT_ANIMATION = "Goplat";
	public readonly GoplatKind Kind;
	private const int RISE_SPEED = 48;
	private readonly int _InitialY;
	public override bool SuspendWhenOutsideView => false;
	public override Color? MinimapColor => MinimapView.GOPLAT_COLOR;

	public FallplatEntity(ViewManager viewManager, BaseView view, GoplatKind kind, Point internalPosition)
		: base(viewManager, view, GoplatEntity.GetSpriteFile(kind))
	{
		Kind = kind;
		Behavior = CreateMomentumBehavior();
		InternalPosition = internalPosition;
		_InitialY = Position.Y;
	}

	private MomentumBehavior CreateMomentumBehavior()
	{
		return new MomentumBehavior(this, FALLPLAT_ANIMATION)
		{
			OnHitFloor = OnHitFloor
		};
	}

	protected override void DoUpdate()
	{
		var keenEdge = Keen.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
		// This is true unless Keen uses a momentum behavior with upward (negative Y) momentum, so
		// a falling or standing Keen counts.
		bool keenMovingDown = !(Keen.Behavior is MomentumBehavior m && m.Momentum.Y < 0);
		if ((keenEdge.Intersects(GetEdgeCheckRectangle(EntityHitboxEdge.Top)) && keenMovingDown))
		{
			var pos = Position;
			// Position is sampled before and after the base update so the exact delta can be
			// applied to Keen in the same frame.
			base.DoUpdate();
			// The position delta is scaled by POSITION_FACTOR to convert it into internal units.
			var movementAmount = new Point((Position.X - pos.X) * POSITION_FACTOR, (Position.Y - pos.Y) * POSITION_FACTOR);
			Keen.InternalPosition = new(Keen.InternalPosition.X + movementAmount.X, Keen.InternalPosition.Y + movementAmount.Y);
		}
		else
		{
			base.DoUpdate();
		}

		var behavior = (MomentumBehavior)Behavior;

		if (!Keen.IsDying && keenMovingDown && Keen.GetRidingBaseEntity() == this)
		{
			_HasHitBottom = false;
			behavior.Acceleration = new(0, MomentumBehavior.GRAVITY_FACTOR);
		}
		else
		{
			// Rising needs OnHitFloor to have set _HasHitBottom. If Keen steps off mid-fall, the
			// gravity set earlier stays in place until the floor is reached.
			if (_HasHitBottom)
			{
				behavior.Acceleration = new(0, 0);
				behavior.Momentum = new(0, -RISE_SPEED);
			}
		}
	}

	private BehaviorEventResult OnHitFloor()
	{
		_HasHitBottom = true;
		var behavior = (MomentumBehavior)Behavior;
		behavior.Momentum = Point.Zero;
		behavior.Acceleration = Point.Zero;
		return BehaviorEventResult.Continue;
	}

	public override bool IsObstructed(EntityHitboxEdge direction, bool slopeHandling, bool platformHandling)
	{
		if (View is GameplayView view && direction == EntityHitboxEdge.Bottom)
		{
			var edgeCheckRectangle = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
			// Converts the bottom point to a quarter-tile grid cell, rounding down for negative
			// values too, and compares it with icon positions. Only a Block icon there counts as
			// floor; level tiles are not consulted.
			var checkTile = new Point(Utils.DivideAlwaysDown(edgeCheckRectangle.X, Constants.TileSize / 4), Utils.DivideAlwaysDown(edgeCheckRectangle.Y, Constants.TileSize / 4));
			if (view.Level.Icons.Any(icon => icon.Position == checkTile && icon.Value == IconValues.Block))
			{
				return true;
			}
		}
		else if (direction == EntityHitboxEdge.Top && Position.Y <= _InitialY)
		{
			return true;
		}
		return false;
	}
}
