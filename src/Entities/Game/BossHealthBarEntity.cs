/*
 * Shows the Shikadi master's remaining lives as a UI bar fixed to the screen. The bar slides down
 * from above to its resting spot and owns three marker children. Each marker is hidden when its
 * index is at or above the boss's Lives. The boss is found lazily on the first update by searching
 * the parent's children, so the bar must share a parent with a ShikadiMasterEntity.
 */
using System.Linq;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.EnemiesK5;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Game;

internal class BossHealthBarEntity : BaseEntity
{
	/// <summary>
	/// Marker positions are built from these two offsets. Marker 2 gets LastMarkerOffset, and each
	/// lower index adds FurtherMarkerOffset, which gives (-42,10), (-28,10) and (-14,10) for
	/// indices 0 to 2.
	/// </summary>
	private static readonly Point LastMarkerOffset = new Point(-14, 10);
	private static readonly Point FurtherMarkerOffset = new Point(-14, 0);
	private static readonly Point InitialPosition = new Point(312, -24);
	private static readonly Point TargetPosition = new Point(312, 8);

	//--------------------------------------------------------------------------
	// Constants
	//--------------------------------------------------------------------------

	//Animation names
	private const string ANIMATION_BASE = "Base";
	private const string ANIMATION_MARKER = "Marker";

	//Miscellaneous
	private const int MARKER_SPACES = 3;
	private const int MOVEMENT_SPEED = 48;

	//--------------------------------------------------------------------------
	// Fields
	//--------------------------------------------------------------------------

	private ShikadiMasterEntity _Boss;
	private readonly DecorationEntity[] _Markers = new DecorationEntity[MARKER_SPACES];

	//--------------------------------------------------------------------------
	// Constructors Etc.
	//--------------------------------------------------------------------------

	public BossHealthBarEntity(ViewManager viewManager, BaseView view)
		: base(viewManager, view, "data/sprites/shikadi_master_health_bar.txt")
	{
		Behavior = new IdleBehavior(this, ANIMATION_BASE);
		Position = InitialPosition;

		// The loop counts downward because each marker's position is derived from the next-higher
		// index, so that marker must already be in the array.
		for (int i = MARKER_SPACES - 1; i >= 0; i--)
		{
			var entity = new DecorationEntity(viewManager, View, "data/sprites/shikadi_master_health_bar.txt");
			entity.Behavior = new IdleBehavior(entity, ANIMATION_MARKER);

			if (i == MARKER_SPACES - 1)
			{
				entity.Position = LastMarkerOffset;
			}
			else
			{
				entity.Position = _Markers[i + 1].Position + FurtherMarkerOffset;
			}

			entity.SetParent(this);
			_Markers[i] = entity;
		}
	}

	//--------------------------------------------------------------------------
	// Properties
	//--------------------------------------------------------------------------

	public override bool IgnoreScrolling => true;
	public override bool ApplyClipping => false;
	public override bool SuspendWhenOutsideView => false;
	protected override int RenderPriority => Constants.PRIORITY_UI;

	//--------------------------------------------------------------------------
	// Methods
	//--------------------------------------------------------------------------

	protected override void DoUpdate()
	{
		base.DoUpdate();

		// Lowering
		if (Position.Y < TargetPosition.Y)
		{
			// The move is made in internal units (Position times POSITION_FACTOR), so Position
			// moves by only part of MOVEMENT_SPEED per update. Lowering stops once Position.Y
			// reaches TargetPosition.Y.
			InternalPosition = new Point(InternalPosition.X, InternalPosition.Y + MOVEMENT_SPEED);
		}

		//-------------------------------------
		// Get boss shield power
		//-------------------------------------

		// Obtain reference
		// Note that this will cause issues if we ever add different bosses that need health bar, in which case
		// the health bar will be spawned under the boss entity.
		if (_Boss == null)
			_Boss = Parent.Children.First(e => e is ShikadiMasterEntity) as ShikadiMasterEntity;

		for (int i = 0; i < MARKER_SPACES; i++)
		{
			// Marker i is shown only while Lives exceeds i. With Lives 2, markers 0 and 1 show and
			// marker 2 is hidden; with Lives 0, all three are hidden.
			_Markers[i].Hidden = _Boss.Lives <= i;
		}
	}
}
