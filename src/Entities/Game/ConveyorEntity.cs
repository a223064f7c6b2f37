/*
 * Pushes Keen sideways when his bottom point touches the conveyor's one-unit-high strip. He moves
 * one internal unit at a time, up to MOVE_AMOUNT per collision check, and stops early at a wall.
 * Direction is reduced to -1 or 1 so it can serve as the step size.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game;

internal class ConveyorEntity : BaseEntity
{
	//--------------------------------------------------------------------------
	// Constants
	//--------------------------------------------------------------------------

	private const int MOVE_AMOUNT = 32;

	//--------------------------------------------------------------------------
	// Other fields
	//--------------------------------------------------------------------------

	public int Direction;
	public int SwitchIndex = -1;

	//--------------------------------------------------------------------------
	// Constructors Etc.
	//--------------------------------------------------------------------------

	public ConveyorEntity(ViewManager viewManager, BaseView view, int direction) : base(viewManager, view)
	{
		// Any negative value becomes -1, and zero or any positive value becomes 1, so every step
		// moves exactly one unit.
		Direction = direction < 0 ? -1 : 1;
	}

	//--------------------------------------------------------------------------
	// Properties
	//--------------------------------------------------------------------------

	public override Rectangle CollisionRectangle => new Rectangle(-8, -16, 16, 1);

	public override bool ApplyClipping => false;

	//--------------------------------------------------------------------------
	// Methods
	//--------------------------------------------------------------------------

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		var edge = Keen.GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);

		if (edge.Intersects(AbsoluteCollisionRectangle) && !Keen.IsDying)
		{
			MoveEntity(Keen);
		}
		return base.CheckCollisions(isFinalCheck);
	}

	private void MoveEntity(BaseEntity entity)
	{
		for (int i = 0; i < MOVE_AMOUNT; i++)
		{
			//Stop when hitting a wall
			if (Direction < 0 && (Utils.ModuloPositive(entity.InternalPosition.X, Constants.TileSize) == 0 && entity.IsObstructed(EntityHitboxEdge.Left)) || (Direction > 0 && (Utils.ModuloPositive(entity.InternalPosition.X, Constants.TileSize) == Constants.TileSize - 1) && entity.IsObstructed(EntityHitboxEdge.Right)))
			{
				break;
			}

			entity.InternalPosition = new Point(entity.InternalPosition.X + Direction, entity.InternalPosition.Y);
		}
	}
}
