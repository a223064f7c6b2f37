/*
 * Follows a path and kills Keen on contact until one of his shots stuns it for 600 updates, with
 * flashing stun stars attached as a child entity. During the last 60 updates of the stun it
 * blinks, and then it resumes the path behavior saved at construction.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace GalaxyReimagined.Entities.EnemiesK5;

internal class VoltefaceEntity : PathEntity
{
	private const string ANIMATION_MOVE = "Move";

	private const string ANIMATION_STUNNED = "Stunned";

	private const int REVIVE_WARNING_TIME = 60;

	private const int REVIVE_FLASH_TIME = 5;

	private const int MOVE_SPEED_EASY = 96;

	private const int MOVE_SPEED = 144;

	private const int STUN_DURATION = 600;

	public bool Stunned;

	private BaseBehavior _MainBehavior;

	private StunStarsEntity _StarsEntity;

	public static readonly Point StunStarsOffset = new Point(0, -896);

	protected override string MoveAnimation => ANIMATION_MOVE;

	protected override int MoveSpeed => (base.Difficulty != UserData.GameDifficulty.Easy) ? MOVE_SPEED : MOVE_SPEED_EASY;

	public override Color? MinimapColor => MinimapView.ENEMY_COLOR;

	public override bool SuspendWhenOutsideView => false;

	public VoltefaceEntity(ViewManager viewManager, BaseView view, Point internalPosition)
		: base(viewManager, view, "data/sprites/volteface.txt", internalPosition)
	{
		// Saves the behavior set by the base constructor, because stunning replaces Behavior and
		// it must be restored afterwards.
		_MainBehavior = Behavior;
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (!Stunned)
		{
			if (IsCollidingWith(Keen))
			{
				Keen.Die(KeenDeathForceLevel.None, ignoreGodMode: false, KeenDeath.Normal);
			}
			System.Collections.Generic.IEnumerable<ShotEntity> collidingShots = from e in base.Parent.Children
				let shotEntity = e as ShotEntity
				where shotEntity != null && shotEntity.Origin == ShotOrigin.Keen && !shotEntity.IsDisappearing && shotEntity.IsCollidingWith(this)
				select shotEntity;
			if (collidingShots.Any())
			{
				foreach (ShotEntity shot in collidingShots)
				{
					shot.Destroy(playSound: false);
				}
				PlaySound("data/sound/shot_hit.ogg");
				Behavior = CreateStunBehavior();
				Stunned = true;
				// Removes any earlier stars before attaching new ones, so only one set is shown.
				if (_StarsEntity != null)
				{
					_StarsEntity.Remove = true;
				}
				_StarsEntity = new StunStarsEntity(ViewManager, View, flashing: true);
				_StarsEntity.InternalPosition = StunStarsOffset;
				_StarsEntity.SetParent(this);
				// Terminate so that the base collision check is skipped in the update the stun
				// begins.
				return BehaviorEventResult.Terminate;
			}
		}
		return base.CheckCollisions(isFinalCheck);
	}

	private IdleBehavior CreateStunBehavior()
	{
		return new IdleBehavior(this, ANIMATION_STUNNED, 0)
		{
			OnUpdate = HandleStunUpdate
		};
	}

	private BehaviorEventResult HandleStunUpdate()
	{
		if (Behavior.UpdatesRun >= STUN_DURATION)
		{
			// Visibility is reset here, since the blink may have left the entity hidden.
			Hidden = false;
			Stunned = false;
			if (_StarsEntity != null)
			{
				_StarsEntity.Remove = true;
			}
			Behavior = _MainBehavior;
			return BehaviorEventResult.Terminate;
		}
		// During the final 60 updates it blinks in 10-update cycles. For example, at update 543,
		// 543 mod 10 is 3, which is below 5, so it is hidden.
		if (Behavior.UpdatesRun >= STUN_DURATION - REVIVE_WARNING_TIME)
		{
			int updateNumber = Behavior.UpdatesRun % (REVIVE_FLASH_TIME * 2);
			Hidden = updateNumber < REVIVE_FLASH_TIME;
		}
		return BehaviorEventResult.Continue;
	}
}
