/*
 * Runs game objects as a tree: each entity holds its children, a sprite instance, a behavior and a
 * fixed-point position relative to its positioning parent. A root calls Update and Render each
 * frame, and each call recurses through the children grouped by priority, with the entity itself
 * handled in the priority-0 slot. During update, DoUpdate runs the behavior and collision checks,
 * copies the behavior's animation onto the sprite and then pushes the entity out of solid tiles.
 * Entity-to-entity tests only match entities under the same collision-containing ancestor. Tile
 * tests read the gameplay view's solidity map and do nothing when there is none.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalaxyReimagined.Sprites;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.UserData;

namespace GalaxyReimagined.Entities;

internal abstract class BaseEntity
{
	/// <summary>
	/// Gathers every entity with a non-empty hitbox below the nearest collision-containing
	/// ancestor, or below this entity if no ancestor contains collisions. Subtrees rooted at
	/// suspended, removed or containing children are skipped, and this entity is dropped from the
	/// result.
	/// </summary>
	public List<BaseEntity> CollisionCandidates
	{
		get
		{
			BaseEntity containingAncestor = GetCollisionContainingAncestor();
			List<BaseEntity> result = new List<BaseEntity>();
			AddCollisionCandidatesToList(result, containingAncestor);
			result.Remove(this);
			return result;
		}
	}

	/// <summary>
	/// Sub-units per position unit: InternalPosition is stored 64 times finer than Position, so
	/// movement can be smaller than one unit.
	/// </summary>
	public const int POSITION_FACTOR = 64;
	protected const string DATA_SPRITES = "data/sprites", DATA_SOUND = "data/sound";

	public readonly ViewManager ViewManager;

	public Sprite Sprite
	{
		get
		{
			if (SpriteInstance == null)
				return null;

			return SpriteInstance.Sprite;
		}
	}

	public SpriteInstance SpriteInstance
	{
		get;
		protected set;
	}

	public readonly List<BaseEntity> Children = new List<BaseEntity>();

	public BaseEntity Parent
	{
		get;
		private set;
	}

	public virtual BaseEntity PositioningParent
	{
		get
		{
			return Parent;
		}
	}

	public readonly BaseView View;

	/// <summary>
	/// The setter puts the internal point at the horizontal middle and bottom-most sub-unit of the
	/// cell. For example, Position (3, 5) gives InternalPosition (3*64+32, 5*64+63) = (224, 383),
	/// and for non-negative values the getter divides back to (3, 5).
	/// </summary>
	public virtual Point Position
	{
		get
		{
			return new Point(Utils.DivideAlwaysDown(InternalPosition.X, POSITION_FACTOR), Utils.DivideAlwaysDown(InternalPosition.Y, POSITION_FACTOR));
		}
		set
		{
			InternalPosition = new Point(value.X * POSITION_FACTOR + POSITION_FACTOR / 2, value.Y * POSITION_FACTOR + POSITION_FACTOR - 1);
		}
	}

	/// <summary>
	/// Raw fixed-point position relative to the positioning parent; writing it directly keeps the
	/// sub-unit remainder that the Position setter would reset.
	/// </summary>
	public Point InternalPosition
	{
		get;
		set;
	}

	/// <summary>
	/// Root-space position: the positions of all positioning ancestors are added to this one. The
	/// setter subtracts that sum so the stored position stays relative.
	/// </summary>
	public Point AbsolutePosition
	{
		get
		{
			return GetInheritedPosition() + Position;
		}
		set
		{
			Position = value - GetInheritedPosition();
		}
	}

	/// <summary>
	/// Hidden stops rendering and Suspended stops updating, and each covers the whole subtree
	/// because the recursion returns early. Remove stops both and makes the parent drop this entity
	/// at the end of that priority's update pass.
	/// </summary>
	public bool Hidden;
	public bool Suspended;
	public bool Remove;

	public virtual bool IgnoreScrolling
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Children run in ascending priority, and the parent itself runs at 0 before its priority-0
	/// children, so negative values run before the parent and positive ones after it.
	/// </summary>
	protected virtual int UpdatePriority
	{
		get
		{
			return 0;
		}
	}

	protected virtual int RenderPriority
	{
		get
		{
			return 0;
		}
	}

	public virtual Color? MinimapColor
	{
		get
		{
			return null;
		}
	}

	public virtual int MinimapPriority
	{
		get
		{
			return 2;
		}
	}

	/// <summary>
	/// When true, this entity opens a separate collision space: its descendants only collide with
	/// each other, and the subtree is left out of candidate lists gathered from above.
	/// </summary>
	public virtual bool ContainCollisions
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// When false, Clip leaves the entity in place even if it overlaps solid tiles.
	/// </summary>
	public virtual bool ApplyClipping
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Enables the extra side probes that IsObstructed makes for Top and Bottom.
	/// </summary>
	public virtual bool WideVerticalCollisionDetection
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// When false, PlaySound only plays while the hitbox is near the view.
	/// </summary>
	protected virtual bool PlaySoundsWhenOutsideView
	{
		get
		{
			return false;
		}
	}

	public virtual bool SuspendWhenOutsideView
	{
		get
		{
			return true;
		}
	}

	public int SuspendOutsideViewTimer;

	public BaseBehavior Behavior;

	protected Randomizer Randomizer;

	private KeenEntity _Keen = null;
	/// <summary>
	/// Returns the first KeenEntity among the parent's children. It is cached only once found, so a
	/// null result is searched for again on the next read.
	/// </summary>
	protected KeenEntity Keen
	{
		get
		{
			// Store the Keen entity for a small optimization.
			if (_Keen == null && Parent != null)
				_Keen = (KeenEntity)Parent.Children.FirstOrDefault(e => e is KeenEntity);

			return _Keen;
		}
	}

	protected GameDifficulty Difficulty
	{
		get
		{
			return ViewManager.SaveData.Difficulty;
		}
	}

	private SolidityMap _SolidityMap = null;
	/// <summary>
	/// Cached after the first successful read. It stays null outside a GameplayView, and then
	/// clipping and tile obstruction checks do nothing.
	/// </summary>
	public SolidityMap SolidityMap
	{
		get
		{
			if (_SolidityMap != null)
				return _SolidityMap;

			GameplayView gameplayView = View as GameplayView;
			if (gameplayView != null)
			{
				_SolidityMap = gameplayView.SolidityMap;
				return _SolidityMap;
			}

			return null;
		}
	}

	public BaseEntity(ViewManager viewManager, BaseView view)
	{
		SpriteInstance = null;
		ViewManager = viewManager;
		View = view;
		Randomizer = CreateRandomizer();
	}

	/// <summary>
	/// The sprite-based constructors copy the sprite's position through the Position setter, so the
	/// internal point lands in the middle-bottom of that cell.
	/// </summary>
	public BaseEntity(ViewManager viewManager, BaseView view, SpriteInstance spriteInstance)
	{
		SpriteInstance = spriteInstance;
		Position = SpriteInstance.Position;
		ViewManager = viewManager;
		View = view;
		Randomizer = CreateRandomizer();
	}

	public BaseEntity(ViewManager viewManager, BaseView view, string spriteFile)
	{
		SpriteInstance = viewManager.SpriteManager.GetSpriteInstance(spriteFile);
		Position = SpriteInstance.Position;
		ViewManager = viewManager;
		View = view;
		Randomizer = CreateRandomizer();
	}

	/// <summary>
	/// Seeds a per-entity generator from the global one; the seed range stops one short of both int
	/// limits.
	/// </summary>
	private Randomizer CreateRandomizer()
	{
		return new Randomizer(Randomizer.GlobalRandomizer.GetRandomValue(int.MinValue + 1, int.MaxValue - 1));
	}

	#region Positioning

	/// <summary>
	/// Sums the Position of every positioning ancestor, not counting this entity; a root gets (0,
	/// 0).
	/// </summary>
	public Point GetInheritedPosition()
	{
		Point result = new Point(0, 0);

		foreach (BaseEntity ancestor in GetAncestorChain(true, false))
			result += ancestor.Position;

		return result;
	}

	// positioningParent: whether to use the ancestors defined by the Parent property, or the ancestors defined by the PositioningParent property
	public BaseEntity GetAncestor(int generations, bool positioningParent)
	{
		// Walks up one link per generation. A count of 0 or less returns this entity, and the
		// result is null if the chain ends before the count runs out.
		BaseEntity ancestor = this;

		while (ancestor != null && generations > 0)
		{
			ancestor = (positioningParent ? ancestor.PositioningParent : ancestor.Parent);
			generations--;
		}

		return ancestor;
	}

	/// <summary>
	/// Ordered from nearest to farthest; with includeSelf false the list starts at the first
	/// ancestor.
	/// </summary>
	public List<BaseEntity> GetAncestorChain(bool positioningParent, bool includeSelf = true)
	{
		List<BaseEntity> result = new List<BaseEntity>();
		BaseEntity ancestor = (includeSelf ? this : this.GetAncestor(1, positioningParent));

		while (ancestor != null)
		{
			result.Add(ancestor);
			ancestor = ancestor.GetAncestor(1, positioningParent);
		}

		return result;
	}

	/// <summary>
	/// The absolute position is captured before detaching because it depends on the old ancestors;
	/// restoring it afterwards rewrites Position relative to the new chain. insertAtBack puts the
	/// entity at index 0, so it runs before same-priority siblings. A null newParent only detaches.
	/// </summary>
	public void SetParent(BaseEntity newParent, bool insertAtBack = true, bool preserveAbsolutePosition = false)
	{
		Point absolutePositionSnapshot = new Point();
		if (preserveAbsolutePosition)
			absolutePositionSnapshot = AbsolutePosition;

		if (Parent != null)
			Parent.Children.Remove(this);

		if (newParent != null)
		{
			if (insertAtBack && newParent.Children.Count > 0)
				newParent.Children.Insert(0, this);
			else
				newParent.Children.Add(this);
		}

		this.Parent = newParent;

		if (preserveAbsolutePosition)
			AbsolutePosition = absolutePositionSnapshot;
	}

	#endregion

	#region Updating
	/// <summary>
	/// Visits every integer from the lowest to the highest priority present, with 0 always
	/// included. For example, children at -1 and 2 give passes -1, 0, 1 and 2, and pass 1 updates
	/// nothing.
	/// </summary>
	public void Update()
	{
		if (Suspended || Remove)
			return;

		var priorities = Children.Select(c => c.UpdatePriority).Concat(new[] { 0 }).Distinct().Order();
		for (int i = priorities.First(); i <= priorities.Last(); i++)
		{
			if (i == 0)
				UpdateSelf();

			UpdateChildren(i);
		}
	}

	private void UpdateSelf()
	{
		if (SpriteInstance != null)
			SpriteInstance.Update();
		DoUpdate();
	}

	private void UpdateChildren(int updatePriority)
	{
		// Works on a copied array so that children added or removed during updates do not break
		// the enumeration.
		BaseEntity[] childrenToUpdate = Children.Where(c => IsIncludedChild(c, updatePriority, false)).ToArray();
		IEnumerable<BaseEntity> updatedChildren = new BaseEntity[0];
		// Sometimes new entities are created during the update of some entity,
		// as a consequence of which they need to be updated in the same frame, too.
		// So we'll check for this and update these latecomers until none remain.
		do
		{
			foreach (var child in childrenToUpdate)
				child.Update();

			updatedChildren = updatedChildren.Concat(childrenToUpdate);
			// After each round, children at this priority that were not yet updated (latecomers)
			// are picked up, and the loop stops when a round finds none.
			childrenToUpdate = Children.Except(updatedChildren).Where(c => IsIncludedChild(c, updatePriority, false)).ToArray();
		} while (childrenToUpdate.Length > 0);

		// Removal waits until all children of this priority have updated and only touches this
		// priority; other children are removed in their own pass.
		Children.RemoveAll(c => c.Remove && IsIncludedChild(c, updatePriority, false));
	}

	private bool IsIncludedChild(BaseEntity child, int priority, bool isRender)
	{
		return (isRender ? child.RenderPriority : child.UpdatePriority) == priority;
	}

	protected virtual void DoUpdate()
	{
		bool loopBehavior = true;
		while (loopBehavior)
		{
			// TerminateAndUpdateAgain from the behavior requests another round this frame. The
			// collision check is told it is final only when no further round is requested.
			loopBehavior = Behavior != null && Behavior.Update() == BehaviorEventResult.TerminateAndUpdateAgain;
			BehaviorEventResult checkResult = CheckCollisions(!loopBehavior);
			// The collision result can override the behavior: TerminateAndUpdateAgain forces
			// another round, Terminate ends the loop, and Continue keeps the behavior's decision.
			switch (checkResult)
			{
				case BehaviorEventResult.Continue:
					break;
				case BehaviorEventResult.TerminateAndUpdateAgain:
					loopBehavior = true;
					break;
				case BehaviorEventResult.Terminate:
					loopBehavior = false;
					break;
			}
		}

		if (Behavior != null && SpriteInstance != null)
		{
			if (SpriteInstance.Animation != Behavior.AnimationName)
				SpriteInstance.Animation = Behavior.AnimationName;

			// A non-negative AnimationFrame pins that frame and stops animation, while a negative
			// one lets the sprite animate on its own.
			if (Behavior.AnimationFrame >= 0)
			{
				SpriteInstance.Animating = false;
				SpriteInstance.FrameIndex = Behavior.AnimationFrame;
			}
			else
				SpriteInstance.Animating = true;
		}

		// Runs after the behavior and collisions, so the frame ends with the entity pushed out of
		// solid tiles.
		Clip();
	}

	/// <summary>
	/// The default has no effect on DoUpdate's loop; overrides return Terminate or
	/// TerminateAndUpdateAgain to steer it.
	/// </summary>
	protected virtual BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		return BehaviorEventResult.Continue;
	}

	#endregion

	#region Rendering

	public void Render(SpriteBatch spriteBatch, Rectangle viewArea)
	{
		if (Hidden || Remove)
			return;

		// The zeroed location is passed down, so the whole subtree is drawn without scrolling.
		if (IgnoreScrolling)
			viewArea.Location = new Point(0, 0);

		// Unlike Update, only the priorities actually present, plus 0, are visited.
		var priorities = Children.Select(c => c.RenderPriority).Concat(new[]{ 0 }).Distinct().Order();
		foreach (var i in priorities)
		{
			if (i == 0)
				RenderSelf(spriteBatch, viewArea);

			RenderChildren(spriteBatch, viewArea, i);
		}
	}

	private void RenderSelf(SpriteBatch spriteBatch, Rectangle viewArea)
	{
		if (SpriteInstance != null)
		{
			// Synced right before drawing, so the sprite follows parent moves made after it
			// updated.
			SpriteInstance.Position = AbsolutePosition;
			SpriteInstance.Render(spriteBatch, viewArea);
		}
		CustomRender(spriteBatch, viewArea);
	}

	private void RenderChildren(SpriteBatch spriteBatch, Rectangle viewArea, int priority)
	{
		foreach (BaseEntity child in Children.Where(c => IsIncludedChild(c, priority, true)).ToArray())
			child.Render(spriteBatch, viewArea);
	}

	protected virtual void CustomRender(SpriteBatch spriteBatch, Rectangle viewArea)
	{
		/* Meant for entities which need special rendering that the SpriteInstance can't do. */
	}

	#endregion

	#region Collisions

	/// <summary>
	/// Hitbox relative to the entity origin, made by subtracting the sprite's position. It is empty
	/// without a sprite, which keeps the entity out of candidate lists.
	/// </summary>
	public virtual Rectangle CollisionRectangle
	{
		get
		{
			if (SpriteInstance == null)
				return new Rectangle(0, 0, 0, 0);
			Rectangle result = SpriteInstance.Hitbox;
			result.Location -= SpriteInstance.Position;
			return result;
		}
	}

	private static void AddCollisionCandidatesToList(List<BaseEntity> result, BaseEntity currentEntity)
	{
		if (currentEntity != null)
		{
			if (currentEntity.CollisionRectangle.Width > 0 && currentEntity.CollisionRectangle.Height > 0)
				result.Add(currentEntity);
		}

		foreach (BaseEntity child in currentEntity.Children.Where(c => !c.Suspended && !c.Remove && !c.ContainCollisions))
			AddCollisionCandidatesToList(result, child);
	}

	/// <summary>
	/// Walks Parent links, counting this entity first, for the nearest entity with
	/// ContainCollisions. If none is found it returns this entity, so two entities with no
	/// container above them compare unequal and IsCollidingWith reports false.
	/// </summary>
	private BaseEntity GetCollisionContainingAncestor()
	{
		if (this.ContainCollisions)
			return this;

		BaseEntity ancestor = Parent;
		while (ancestor != null)
		{
			if (ancestor.ContainCollisions)
				return ancestor;

			ancestor = ancestor.Parent;
		}

		return this;
	}

	public Rectangle AbsoluteCollisionRectangle
	{
		get
		{
			Rectangle result = CollisionRectangle;
			result.Location += AbsolutePosition;

			return result;
		}
	}

	/// <summary>
	/// Rejects self, suspended targets and targets in another collision space before the rectangle
	/// test.
	/// </summary>
	public bool IsCollidingWith(BaseEntity otherEntity)
	{
		if (otherEntity == this || otherEntity.Suspended)
			return false;

		if (GetCollisionContainingAncestor() != otherEntity.GetCollisionContainingAncestor())
			return false;

		return InternalIsCollidingWith(otherEntity);
	}

	public bool EdgeIsCollidingWith(BaseEntity otherEntity, EntityHitboxEdge edge, bool includeCorners = false, int inset = 0)
	{
		if (otherEntity == this || otherEntity.Suspended)
			return false;

		if (GetCollisionContainingAncestor() != otherEntity.GetCollisionContainingAncestor())
			return false;

		return InternalEdgeIsCollidingWith(otherEntity, edge, includeCorners, inset);
	}

	public bool SubregionIsCollidingWith(BaseEntity otherEntity, Point subregionSize)
	{
		if (otherEntity == this || otherEntity.Suspended)
			return false;

		if (GetCollisionContainingAncestor() != otherEntity.GetCollisionContainingAncestor())
			return false;

		return InternalSubregionIsCollidingWith(otherEntity, subregionSize);
	}

	/// <summary>
	/// Candidates already come from this entity's collision space, so no container check is
	/// repeated. The query is lazy and is re-evaluated on each enumeration.
	/// </summary>
	protected IEnumerable<BaseEntity> GetAllCollidingEntities()
	{
		return CollisionCandidates.Where(cc => InternalIsCollidingWith(cc));
	}

	private bool InternalIsCollidingWith(BaseEntity otherEntity)
	{
		return (AbsoluteCollisionRectangle.Intersects(otherEntity.AbsoluteCollisionRectangle));
	}

	/// <summary>
	/// Shrinks the absolute hitbox to a one-unit strip or cell on the chosen side, moved inward by
	/// inset. For example, Right on a hitbox at X 10 with width 20 and inset 2 gives the column at
	/// X 30-1-2 = 27.
	/// </summary>
	private bool InternalEdgeIsCollidingWith(BaseEntity otherEntity, EntityHitboxEdge edge, bool includeCorners, int inset)
	{
		Rectangle myHitbox = AbsoluteCollisionRectangle;

		switch (edge)
		{
			case EntityHitboxEdge.Left:
				myHitbox.Width = 1;
				myHitbox.X += inset;
				break;
			case EntityHitboxEdge.Top:
				myHitbox.Height = 1;
				myHitbox.Y += inset;
				break;
			case EntityHitboxEdge.Right:
				myHitbox.X = myHitbox.Right - 1 - inset;
				myHitbox.Width = 1;
				break;
			case EntityHitboxEdge.Bottom:
				myHitbox.Y = myHitbox.Bottom - 1 - inset;
				myHitbox.Height = 1;
				break;
			case EntityHitboxEdge.TopLeft:
				myHitbox.X += inset;
				myHitbox.Y += inset;
				myHitbox.Width = 1;
				myHitbox.Height = 1;
				break;
			case EntityHitboxEdge.TopRight:
				myHitbox.X = myHitbox.Right - 1 - inset;
				myHitbox.Y += inset;
				myHitbox.Width = 1;
				myHitbox.Height = 1;
				break;
			case EntityHitboxEdge.BottomRight:
				myHitbox.X = myHitbox.Right - 1 - inset;
				myHitbox.Y = myHitbox.Bottom - 1 - inset;
				myHitbox.Width = 1;
				myHitbox.Height = 1;
				break;
			case EntityHitboxEdge.BottomLeft:
				myHitbox.X += inset;
				myHitbox.Y = myHitbox.Bottom - 1 - inset;
				myHitbox.Width = 1;
				myHitbox.Height = 1;
				break;
			case EntityHitboxEdge.LeftPoint:
				myHitbox.X += inset;
				// The point variants keep one coordinate of the hitbox and set the other to the
				// entity origin's, not to the hitbox's center.
				myHitbox.Y = AbsolutePosition.Y;
				myHitbox.Width = 1;
				myHitbox.Height = 1;
				break;
			case EntityHitboxEdge.TopPoint:
				myHitbox.X = AbsolutePosition.X;
				myHitbox.Y += inset;
				myHitbox.Width = 1;
				myHitbox.Height = 1;
				break;
			case EntityHitboxEdge.RightPoint:
				myHitbox.X = myHitbox.Right - 1 - inset;
				myHitbox.Y = AbsolutePosition.Y;
				myHitbox.Width = 1;
				myHitbox.Height = 1;
				break;
			case EntityHitboxEdge.BottomPoint:
				myHitbox.X = AbsolutePosition.X;
				myHitbox.Y = myHitbox.Bottom - 1 - inset;
				myHitbox.Width = 1;
				myHitbox.Height = 1;
				break;
			default:
				throw new NotImplementedException();
		}

		// Without corners, side strips lose one unit at each end. A side of length 2 or less then
		// has no size left, and the test returns false.
		if (!includeCorners)
		{
			switch (edge)
			{
				case EntityHitboxEdge.Left:
				case EntityHitboxEdge.Right:
					++myHitbox.Y;
					myHitbox.Height -= 2;
					break;
				case EntityHitboxEdge.Top:
				case EntityHitboxEdge.Bottom:
					++myHitbox.X;
					myHitbox.Width -= 2;
					break;
			}
		}

		return (myHitbox.Width > 0 && myHitbox.Height > 0 && myHitbox.Intersects(otherEntity.AbsoluteCollisionRectangle));
	}

	/// <summary>
	/// Centers a rectangle of the given size on the hitbox using integer halves. For example, a
	/// hitbox at X 10 with width 20 and a subregion width of 6 gives X 10 + 7 = 17.
	/// </summary>
	private bool InternalSubregionIsCollidingWith(BaseEntity otherEntity, Point subregionSize)
	{
		Rectangle subregion = new Rectangle();
		subregion.Width = subregionSize.X;
		subregion.Height = subregionSize.Y;
		subregion.X = AbsoluteCollisionRectangle.X + (AbsoluteCollisionRectangle.Width - subregion.Width) / 2;
		subregion.Y = AbsoluteCollisionRectangle.Y + (AbsoluteCollisionRectangle.Height - subregion.Height) / 2;

		return subregion.Intersects(otherEntity.AbsoluteCollisionRectangle);
	}

	/// <summary>
	/// Pushes the entity out of solid tiles one position unit at a time, vertically first, then
	/// horizontally.
	/// </summary>
	private void Clip()
	{
		if (!ApplyClipping)
			return;

		SolidityMap map = SolidityMap;
		if (map == null)
			return;

		// BottomPoint is one row below the hitbox at the origin column, so moving up one row tests
		// the hitbox's bottom row. Each step raises both the entity and the probe.
		Rectangle bottomCheckRectangle = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
		bottomCheckRectangle.Y -= 1;
		while (map[bottomCheckRectangle.X, bottomCheckRectangle.Y] == TileSolidity.Solid)
		{
			InternalPosition = new Point(InternalPosition.X, InternalPosition.Y - POSITION_FACTOR);
			bottomCheckRectangle.Y -= 1;
		}

		// Likewise, the top probe starts on the hitbox's top row and moves down with the entity.
		Rectangle topCheckRectangle = GetEdgeCheckRectangle(EntityHitboxEdge.TopPoint);
		topCheckRectangle.Y += 1;
		while (map[topCheckRectangle.X, topCheckRectangle.Y] == TileSolidity.Solid)
		{
			InternalPosition = new Point(InternalPosition.X, InternalPosition.Y + POSITION_FACTOR);
			topCheckRectangle.Y += 1;
		}

		int yShift;
		// A cap of -1 leaves out the hitbox's outermost column on that side, so a wall that only
		// touches the edge does not shift the entity. Only solid inside pushes it, rightward from
		// the left half and leftward from the right half.
		while (CheckObstructionDistance(-1, out yShift, -1) != 0)
		{
			InternalPosition = new Point(InternalPosition.X + POSITION_FACTOR, InternalPosition.Y);
		}

		while (CheckObstructionDistance(1, out yShift, -1) != 0)
		{
			InternalPosition = new Point(InternalPosition.X - POSITION_FACTOR, InternalPosition.Y);
		}
	}

	/// <summary>
	/// Sideways, it asks CheckObstructionDistance when slopes are handled, or otherwise scans the
	/// hitbox area between that side and the origin. Up and down test the single cell just outside
	/// the hitbox at the origin column.
	/// </summary>
	public virtual bool IsObstructed(EntityHitboxEdge direction, bool slopeHandling = true, bool platformHandling = true)
	{
		SolidityMap map = SolidityMap;
		if (map == null)
			return false;

		int yShift;
		Rectangle checkRectangle;
		switch (direction)
		{
			case EntityHitboxEdge.Left:
				if (slopeHandling)
					return CheckObstructionDistance(-1, out yShift) != 0;
				else
					checkRectangle = GetEdgeCheckRectangle(EntityHitboxEdge.Left);
				break;
			case EntityHitboxEdge.Right:
				if (slopeHandling)
					return CheckObstructionDistance(1, out yShift) != 0;
				else
					checkRectangle = GetEdgeCheckRectangle(EntityHitboxEdge.Right);
				break;
			case EntityHitboxEdge.Top:
				checkRectangle = GetEdgeCheckRectangle(EntityHitboxEdge.TopPoint);
				break;
			case EntityHitboxEdge.Bottom:
				checkRectangle = GetEdgeCheckRectangle(EntityHitboxEdge.BottomPoint);
				break;
			default:
				throw new ArgumentException();
		}

		for (int y = checkRectangle.Y; y < checkRectangle.Bottom; y++)
		{
			for (int x = checkRectangle.X; x < checkRectangle.Right; x++)
			{
				// A platform blocks only downward and only at its top surface: the row must be a
				// tile's first row or have no platform directly above it.
				if (map[x, y] == TileSolidity.Solid)
					return true;
				else if (platformHandling && direction == EntityHitboxEdge.Bottom && map[x, y] == TileSolidity.Platform)
				{
					/* Check for a parapeted platform tile. */
					if (Utils.ModuloPositive(y, Tileset.TILE_SIZE) == 0 || map[x, y - 1] != TileSolidity.Platform)
						return true;
				}
			}
		}

		/* Using a taller horizontal check area here can also help prevent certain tunnel bugs,
		   as Keen doesn't shift vertically when walking past a too-short gap.
		   The width of this check area is limited, though, as otherwise when Keen walks past
		   a platform at an angle he'll forget he shouldn't jump off the ground. */
		if (direction == EntityHitboxEdge.Top || direction == EntityHitboxEdge.Bottom)
		{
			if (WideVerticalCollisionDetection)
			{
				// Probes 30% of the distance from the origin probe to each hitbox side. For
				// example, a probe at X 100 in a hitbox spanning X 80 to 119 gives left
				// (100-80)*3/10 = 6 and right (120-101)*3/10 = 5.
				int leftCheckWidth = (checkRectangle.X - AbsoluteCollisionRectangle.X) * 3 / 10;
				int rightCheckWidth = (AbsoluteCollisionRectangle.Right - checkRectangle.Right) * 3 / 10;

				int leftAdditionalVerticalOffset = 0;
				int rightAdditionalVerticalOffset = 0;
				int verticalSign = (direction == EntityHitboxEdge.Top ? 1 : -1);
				for (int checkPos = 1; checkPos <= Math.Max(leftCheckWidth, rightCheckWidth); checkPos++)
				{
					// A solid cell with solid one step further toward the entity blocks, while a
					// lone solid cell shifts that side's probe row one step, following a slope.
					if (checkPos <= rightCheckWidth && map[checkRectangle.X + checkPos, checkRectangle.Y + rightAdditionalVerticalOffset] == TileSolidity.Solid)
					{
						if (map[checkRectangle.X + checkPos, checkRectangle.Y + rightAdditionalVerticalOffset + verticalSign] == TileSolidity.Solid)
							return true;
						else
							rightAdditionalVerticalOffset += verticalSign;
					}

					if (checkPos <= leftCheckWidth && map[checkRectangle.X - checkPos, checkRectangle.Y + leftAdditionalVerticalOffset] == TileSolidity.Solid)
					{
						if (map[checkRectangle.X - checkPos, checkRectangle.Y + leftAdditionalVerticalOffset + verticalSign] == TileSolidity.Solid)
							return true;
						else
							leftAdditionalVerticalOffset += verticalSign;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Scans columns outward from the origin toward one side and returns the 1-based distance of
	/// the first blocking column, or 0 if none. A cap of 0, or one above the half-width, means the
	/// full half-width; a negative cap trims that many far columns, so a half-width of 12 with -1
	/// scans 11.
	/// </summary>
	public int CheckObstructionDistance(int direction, out int yShift, int distanceCap = 0)
	{
		yShift = 0;

		SolidityMap map = SolidityMap;
		if (map == null)
			return 0;

		if (direction == 0)
			throw new ArgumentException();

		direction = Math.Sign(direction);

		Rectangle checkRectangle = direction < 0 ? GetEdgeCheckRectangle(EntityHitboxEdge.Left) : GetEdgeCheckRectangle(EntityHitboxEdge.Right);

		if (distanceCap == 0 || distanceCap > checkRectangle.Width)
			distanceCap = checkRectangle.Width;
		else if (distanceCap < 0)
			distanceCap = checkRectangle.Width + distanceCap;

		for (int i = 1; i <= distanceCap; i++)
		{
			// Leftward, checkRectangle.Right is the origin column, so i = 1 is just left of it;
			// rightward, X is the column just right of it.
			int currentX = direction < 0 ? checkRectangle.Right - i : checkRectangle.X + i - 1;
			bool isTopSolid = map[currentX, checkRectangle.Y] == TileSolidity.Solid;
			bool isBottomSolid = map[currentX, checkRectangle.Bottom - 1] == TileSolidity.Solid;

			// Solid at both the top and bottom rows is a wall, whatever the slope.
			if (isTopSolid && isBottomSolid)
				return i;

			bool isBottomPlatform = map[currentX, checkRectangle.Bottom - 1] == TileSolidity.Platform
				&& ((checkRectangle.Bottom - 1) % Tileset.TILE_SIZE == 0 || map[currentX, checkRectangle.Bottom - 2] != TileSolidity.Platform);

			// Solid only at the top with space beneath slides the window down, for a ceiling
			// slope. Solid or platform surface only at the bottom with space above slides it up,
			// and yShift keeps the running total. Otherwise, any solid in the column blocks.
			if (isTopSolid && map[currentX, checkRectangle.Y + 1] != TileSolidity.Solid)
			{
				yShift++;
				checkRectangle.Y += 1;
			}
			else if ((isBottomSolid || isBottomPlatform) && map[currentX, checkRectangle.Bottom - 2] != TileSolidity.Solid)
			{
				yShift--;
				checkRectangle.Y -= 1;
			}
			else
			{
				for (int y = checkRectangle.Top; y < checkRectangle.Bottom; y++)
				{
					if (map[currentX, y] == TileSolidity.Solid)
						return i;
				}
			}
		}

		return 0;
	}

	/// <summary>
	/// Left and Right cover the hitbox between that side and the origin column, without the bottom
	/// row. Top and Bottom are strips just outside, one unit narrower than the hitbox, and the
	/// corners are single cells just above or below. LeftPoint and RightPoint sit on the side
	/// columns at the origin row, while TopPoint and BottomPoint sit just outside at the origin
	/// column.
	/// </summary>
	public Rectangle GetEdgeCheckRectangle(EntityHitboxEdge edge)
	{
		Point inheritedPosition = AbsolutePosition;

		Rectangle result;
		switch (edge)
		{
			case EntityHitboxEdge.Left:
				result = new Rectangle(CollisionRectangle.X, CollisionRectangle.Y, -CollisionRectangle.X, CollisionRectangle.Height - 1);
				break;
			case EntityHitboxEdge.Top:
				result = new Rectangle(CollisionRectangle.X, CollisionRectangle.Y - 1, CollisionRectangle.Width - 1, 1);
				break;
			case EntityHitboxEdge.Right:
				result = new Rectangle(1, CollisionRectangle.Y, CollisionRectangle.Right - 1, CollisionRectangle.Height - 1);
				break;
			case EntityHitboxEdge.Bottom:
				result = new Rectangle(CollisionRectangle.X, CollisionRectangle.Bottom, CollisionRectangle.Width - 1, 1);
				break;
			case EntityHitboxEdge.TopLeft:
				result = new Rectangle(CollisionRectangle.X, CollisionRectangle.Y - 1, 1, 1);
				break;
			case EntityHitboxEdge.TopRight:
				result = new Rectangle(CollisionRectangle.Right - 1, CollisionRectangle.Y - 1, 1, 1);
				break;
			case EntityHitboxEdge.BottomRight:
				result = new Rectangle(CollisionRectangle.Right - 1, CollisionRectangle.Bottom, 1, 1);
				break;
			case EntityHitboxEdge.BottomLeft:
				result = new Rectangle(CollisionRectangle.X, CollisionRectangle.Bottom, 1, 1);
				break;
			case EntityHitboxEdge.LeftPoint:
				result = new Rectangle(CollisionRectangle.X, 0, 1, 1);
				break;
			case EntityHitboxEdge.TopPoint:
				result = new Rectangle(0, CollisionRectangle.Y - 1, 1, 1);
				break;
			case EntityHitboxEdge.RightPoint:
				result = new Rectangle(CollisionRectangle.Right - 1, 0, 1, 1);
				break;
			case EntityHitboxEdge.BottomPoint:
				result = new Rectangle(0, CollisionRectangle.Bottom, 1, 1);
				break;
			default:
				throw new NotImplementedException();
		}

		// Built relative to the origin and shifted here into absolute coordinates.
		result.Location += inheritedPosition;

		return result;
	}

	#endregion

	#region Miscellaneous

	public void PlaySound(string filename)
	{
		if (PlaySoundsWhenOutsideView)
		{
			ViewManager.AudioManager.Sound.PlaySound(filename);
			return;
		}

		Rectangle viewArea = View.ViewRectangle;
		// The view grows 32 units on every side; for example, (0, 0) at 320x200 becomes (-32, -32)
		// at 384x264.
		viewArea.Inflate(32, 32);
		if (viewArea.Intersects(AbsoluteCollisionRectangle))
			ViewManager.AudioManager.Sound.PlaySound(filename);
	}

	#endregion
}

/// <summary>
/// Same value as POSITION_FACTOR, so changing one changes both.
/// </summary>
internal static class Globals { public const int TileSize = BaseEntity.POSITION_FACTOR; }
