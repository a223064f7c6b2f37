/*
 * Grouping node in the entity tree with no hitbox and no update logic of its own; the constructor
 * flag decides whether it opens a separate collision space in which only its descendants collide.
 */
using Microsoft.Xna.Framework;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities;

internal sealed class ContainerEntity : BaseEntity
{
	private readonly bool _ContainCollisions;

	public ContainerEntity(ViewManager viewManager, BaseView view, bool containCollisions) : base(viewManager, view)
	{
		this._ContainCollisions = containCollisions;
	}

	public override bool ContainCollisions
	{
		get
		{
			return _ContainCollisions;
		}
	}

	public override Rectangle CollisionRectangle
	{
		get
		{
			return new Rectangle(0, 0, 0, 0);
		}
	}

	protected override void DoUpdate()
	{
		/* No update code required for the container. */
	}
}
