/*
 * An enemy that cycles between walking, timed peeking and a bite. Walking and peeking both run
 * HandleAttackCheck, which after a short delay tests a trimmed copy of the final attack-frame
 * hitbox on the facing side against Keen. Each new behavior takes its facing from the one it
 * replaces, so direction carries from walk to peek to bite and back. During the bite, only the
 * last animation frame kills Keen, and any Keen shot it touches stuns it.
 */
using Microsoft.Xna.Framework;
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using System;
using System.Linq;
using GalaxyReimagined.Views;
using GalaxyReimagined.UserData;

namespace GalaxyReimagined.Entities.EnemiesK4;

class WormouthEntity : GameEnemy
{

    /// <summary>
    /// Number of updates a walk or peek behavior must run before it can bite. The count starts
    /// afresh for each new behavior.
    /// </summary>
    private const int BITE_DELAY = 10;
    private const int SPEED = 64;
    private const int PEEK_CHANCE = 360;
    private const int PEEK_MINIMUM_DELAY = 90;
    private const int PEEK_TIME = 75;
    private const int PEEK_CHECK_OTHER_DIRECTION_CHANCE = 3;
    private const int ATTACK_DISTANCE_REDUCTION = 12;

    private const string ANIMATION_MOVE = "Move";
    private const string ANIMATION_PEEK = "Peek";
    private const string ANIMATION_ATTACK = "Attack";

    private readonly int AttackDeadlyFrame;
    private readonly Rectangle AttackCheckRectL;
    private readonly Rectangle AttackCheckRectR;

    public override bool ApplyClipping => Behavior.BaseAnimationName != ANIMATION_ATTACK;
    public override Point? StunStarsOffset => new Point(0, -1152);

    public WormouthEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/wormouth.txt")
    {
        Behavior = CreateMoveBehavior();

        // Index of the last AttackL frame; for example, 4 frames gives 3. CheckCollisions compares
        // it with the current frame in both directions.
        AttackDeadlyFrame = Sprite.Animations.First(a => a.Name == "AttackL").Frames.Count - 1;

        // Rectangle is a struct, so the field holds its own copy. Moving X right by 12 and
        // shrinking the width by 12 trims only the left edge: X -100, width 200 becomes X -88,
        // width 188, with the right edge still at 100.
        AttackCheckRectL = Sprite.Animations.First(a => a.Name == "AttackL").Frames.Last().Hitbox;
        AttackCheckRectL.X += ATTACK_DISTANCE_REDUCTION;
        AttackCheckRectL.Width -= ATTACK_DISTANCE_REDUCTION;

        AttackCheckRectR = Sprite.Animations.First(a => a.Name == "AttackR").Frames.Last().Hitbox;
        // Shrinking only the width trims 12 from the right edge of the right-facing box.
        AttackCheckRectR.Width -= ATTACK_DISTANCE_REDUCTION;
    }

    #region moving & random peeking

    private WalkBehavior CreateMoveBehavior()
    {
        WalkBehavior behavior = new(this, ANIMATION_MOVE);

        // Choose a random initial walking direction, or continue walking where we left off
        int sign = Behavior == null ? Randomizer.GetRandomSign() : Math.Sign(Behavior.AnimationDirection.X);
        // A zero facing would give no momentum, so it defaults to right.
        if (sign == 0)
            sign = 1;

        behavior.Momentum = sign * SPEED;

        behavior.OnUpdate = HandleMoveUpdate;

        return behavior;
    }

    private BehaviorEventResult HandleMoveUpdate()
    {
        // After at least 90 updates of walking, each update has a 1 in 360 chance to stop and
        // peek.
        if (Behavior.UpdatesRun >= PEEK_MINIMUM_DELAY && Randomizer.GetOneInXChance(PEEK_CHANCE))
        {
            Behavior = CreatePeekBehavior();
            return BehaviorEventResult.Terminate;
        }

        return HandleAttackCheck();
    }

    private IdleBehavior CreatePeekBehavior(bool flip = false)
    {
        IdleBehavior behavior = new(this, ANIMATION_PEEK, 2);

        if (flip)
        {
            // Mirrors only X, so a flipped peek faces the other way while keeping its vertical
            // facing.
            behavior.SetAnimationDirection(new Point(-Behavior.AnimationDirection.X, Behavior.AnimationDirection.Y));
        }
        else
        {
            behavior.SetAnimationDirection(Behavior.AnimationDirection);
        }

        behavior.TimerDuration = PEEK_TIME;

        behavior.OnUpdate = HandlePeekUpdate;
        behavior.OnTimer = HandlePeekTimer;

        return behavior;
    }

    private BehaviorEventResult HandlePeekUpdate()
    {
        return HandleAttackCheck();
    }

    private BehaviorEventResult HandlePeekTimer()
    {
        // A sign of 0 (Keen level with it in X) also differs from the facing, so it counts as
        // behind.
        if (Math.Sign(Keen.InternalPosition.X - InternalPosition.X) != Math.Sign(Behavior.AnimationDirection.X) &&
            Randomizer.GetOneInXChance(PEEK_CHECK_OTHER_DIRECTION_CHANCE))
        {
            // A coin flip was required to turn around and stay in view.
            // In vanilla, this coin toss takes place while peeking and doesn't flip the animation,
            // so Wormouth still appears to be facing the wrong direction for the rest of the peek.
            // I think it's funnier to have the coin toss take place after peeking, and then we can
            // animate turning around as part of the peek, because there's no animation for that, LOL
            Behavior = CreatePeekBehavior(true);
        }
        else
        {
            // The new walk reads this peek's facing, so after a flipped peek it walks the other
            // way.
            Behavior = CreateMoveBehavior();
        }

        return BehaviorEventResult.Terminate;
    }

    #endregion

    #region attacking & damage

    private BehaviorEventResult HandleAttackCheck()
    {
        if (Behavior.UpdatesRun < BITE_DELAY)
            return BehaviorEventResult.Continue;

        Rectangle keenRect = Keen.AbsoluteCollisionRectangle;
        // Hitboxes are local, so the chosen box is offset by the absolute position before the
        // intersection test.
        Rectangle wormrect = Behavior.AnimationDirection.X < 0 ? AttackCheckRectL : AttackCheckRectR;
        wormrect.Offset(AbsolutePosition);

        if (wormrect.Intersects(keenRect))
        {
            PlaySound("data/sound/wormouth_bite.ogg");
            Behavior = CreateAttackBehavior();

            return BehaviorEventResult.Terminate;
        }

        return BehaviorEventResult.Continue;
    }

    private IdleBehavior CreateAttackBehavior()
    {
        IdleBehavior behavior = new(this, ANIMATION_ATTACK, 2);
        behavior.SetAnimationDirection(Behavior.AnimationDirection);

        behavior.OnAnimationEnd = HandleAttackAnimationEnd;

        return behavior;
    }

    private BehaviorEventResult HandleAttackAnimationEnd()
    {
        Behavior = CreateMoveBehavior();

        return BehaviorEventResult.Terminate;
    }

    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
    {
        if (Behavior.BaseAnimationName != ANIMATION_ATTACK)
        {
            return base.CheckCollisions(isFinalCheck);
        }

        // Only the final frame kills. Shots are checked on every bite frame, and a stun ends the
        // bite.
        if (SpriteInstance.FrameIndex == AttackDeadlyFrame && IsCollidingWith(Keen))
        {
            Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
        }

        if (DestroyAllCollidingKeenShots(true))
        {
            Stun(0);
            return BehaviorEventResult.Terminate;
        }

        return BehaviorEventResult.Continue;
    }

    #endregion
}
