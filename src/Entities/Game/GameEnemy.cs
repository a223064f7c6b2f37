/*
 * Shared base for enemies: stunning, revival after a timed stun, removal of Keen's shots, and
 * treating water boundaries as a solid floor and ceiling. Stun swaps in a momentum behavior that
 * pops the enemy up and lets it fall. When a duration is given, that behavior's update hook counts
 * updates, flashes the enemy near the end and then hands over to GetPostStunBehavior. Enemies with
 * no Stunned animation are simply removed.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System.Linq;
using GalaxyReimagined.Sprites;
using GalaxyReimagined.Misc;

namespace GalaxyReimagined.Entities.Game;

internal abstract class GameEnemy : BaseEntity
{
	//--------------------------------------------------------------------------
	// Constants
	//--------------------------------------------------------------------------

	//Animation names
	protected const string ANIMATION_STUNNED = "Stunned";

	//Miscellaneous
	private const int STUN_VERTICAL_MOMENTUM = 16 * 7;
	private const int REVIVE_WARNING_TIME = 30 * 2;
	private const int REVIVE_FLASH_TIME = 5;

	//--------------------------------------------------------------------------
	// Other fields
	//--------------------------------------------------------------------------

	private BaseEntity _StarsEntity;

	//--------------------------------------------------------------------------
	// Properties
	//--------------------------------------------------------------------------

	public bool Stunned
	{
		get;
		protected set;
	}
	public virtual Point? StunStarsOffset => null;
	public virtual bool TreatWaterAsSolid => true;
	public override Color? MinimapColor => MinimapView.ENEMY_COLOR;

	//--------------------------------------------------------------------------
	// Constructors Etc.
	//--------------------------------------------------------------------------

	protected GameEnemy(ViewManager viewManager, BaseView view, string spriteFile) : base(viewManager, view, spriteFile)
	{
	}

	//--------------------------------------------------------------------------
	// Methods
	//--------------------------------------------------------------------------

	public void Stun(int duration = 0)
	{
		//Check if enemy is already stunned, or if it doesn't have a stun animation
		//(some enemies in Keen 6 don't have one; in such cases we simply remove the entity)
		if (!Stunned)
		{
			if (Sprite.Animations.Any(a => a.Name == ANIMATION_STUNNED))
			{
				Behavior = CreateStunBehavior(duration);
				Stunned = true;

				//Create stun stars entity if applicable
				if (StunStarsOffset != null)
				{
					// Any old stars entity is flagged for removal before a new one replaces it in
					// _StarsEntity.
					if (_StarsEntity != null)
					{
						_StarsEntity.Remove = true;
					}
					// The stars entity is told whether the stun is timed, meaning the duration is
					// above zero.
					_StarsEntity = new StunStarsEntity(ViewManager, View, duration > 0);
					_StarsEntity.InternalPosition = StunStarsOffset.Value;
					_StarsEntity.SetParent(this);
				}
			}
			else
			{
				Remove = true;
			}
		}
	}

	private MomentumBehavior CreateStunBehavior(int duration)
	{
		var behavior = new MomentumBehavior(this, ANIMATION_STUNNED);
		behavior.Momentum = new Point(0, -STUN_VERTICAL_MOMENTUM);
		behavior.Acceleration = new Point(0, MomentumBehavior.GRAVITY_FACTOR);
		behavior.PlatformHandling = true;

		//Set update method for revive, if applicable
		if (duration > 0)
		{
			behavior.OnUpdate = () => HandleStunUpdate(duration);
		}

		var animation = Sprite.Animations.First(a => a.Name == ANIMATION_STUNNED);
		// The stun animation starts on a random frame rather than the first.
		behavior.SetAnimationFrameIndex(Randomizer.GetRandomValue(0, animation.Frames.Count - 1));

		return behavior;
	}

	private BehaviorEventResult HandleStunUpdate(int duration)
	{
		//Lengthen the stun's duration on Easy difficulty
		if (Difficulty == UserData.GameDifficulty.Easy)
		{ 
			// On Easy the limit is 25% longer, and it is computed on each call from the original
			// argument: 200 becomes 250.
			duration = duration * 5 / 4;
		}

		//Check for end of stun's duration
		if (Behavior.UpdatesRun >= duration)
		{
			//Remove star entity if applicable
			Hidden = false;
			Stunned = false;
			if (_StarsEntity != null)
			{
				_StarsEntity.Remove = true;
			}
			// If a subclass does not override GetPostStunBehavior, the enemy is left with a null
			// behavior here.
			Behavior = GetPostStunBehavior();
			return BehaviorEventResult.Terminate;
		}

		//Flash effect starts REVIVE_WARNING_TIME updates before revive
		if (Behavior.UpdatesRun >= duration - REVIVE_WARNING_TIME)
		{
			// Hidden and visible phases alternate every REVIVE_FLASH_TIME updates. For example,
			// with duration 200 (not Easy), flashing starts at update 140: updates 140-144 are
			// hidden (140 % 10 = 0) and 145-149 are visible.
			int updateNumber = Behavior.UpdatesRun % (REVIVE_FLASH_TIME * 2);
			Hidden = updateNumber < REVIVE_FLASH_TIME;
		}

		return BehaviorEventResult.Continue;
	}

	protected virtual BaseBehavior GetPostStunBehavior()
	{
		return null;
	}

	protected bool DestroyAllCollidingKeenShots(bool playSound = true)
	{
		ShotEntity firstFoundEntity = null;
		// Every colliding Keen shot is destroyed, but only the first one plays a sound, so several
		// simultaneous hits make one sound. The return value says whether any shot hit.
		foreach (ShotEntity entity in Parent.Children.Where(e => e is ShotEntity shot && shot.Origin == ShotOrigin.Keen && !shot.IsDisappearing && IsCollidingWith(shot)).Cast<ShotEntity>())
		{
			if (firstFoundEntity == null)
			{
				firstFoundEntity = entity;
			}
			else
			{
				entity.Destroy(false);
			}
		}

		if (firstFoundEntity != null)
		{
			firstFoundEntity.Destroy(playSound);
			return true;
		}

		return false;
	}

	public override bool IsObstructed(EntityHitboxEdge direction, bool slopeHandling = true, bool platformHandling = true)
	{
		//Enemies treat water graphics as solids
		if (TreatWaterAsSolid && Parent != null && (direction == EntityHitboxEdge.Top || direction == EntityHitboxEdge.Bottom))
		{
			Rectangle checkRect = direction == EntityHitboxEdge.Top ? GetEdgeCheckRectangle(EntityHitboxEdge.Top) : GetEdgeCheckRectangle(EntityHitboxEdge.Bottom);
			if (Parent.Children.Any(cc => cc is WaterBoundaryEntity wbe && wbe.AbsoluteCollisionRectangle.Intersects(checkRect)))
			{
				return true;
			}
		}

		return base.IsObstructed(direction, slopeHandling, platformHandling);
	}
}
