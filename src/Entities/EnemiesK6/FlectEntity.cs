/*
 * Runs a walker that pauses to turn, walks, and reflects or absorbs Keen's shots. A turn either
 * keeps a forced direction or, if it has none, faces Keen when it ends. The walk then takes its
 * speed sign from that turn, and every 60 updates it checks whether Keen is behind it, turning if
 * so. A gap or wall forces a turn the other way. Only while walking does collision push Keen out
 * sideways and send horizontal shots moving into its front back at him (not on Easy). Other moving
 * Keen shots stun it.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;
using System;
using System.Linq;
using Xna = Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK6
{
    /// <summary>
    /// Enemy that walks towards Keen, pushes him aside and reflects shots that hit it from the front.
    /// </summary>
    class FlectEntity : GameEnemy
    {
        private const string ANIMATION_TURN = "Turn";
        private const string ANIMATION_WALK = "Walk";
        private const int TURN_TIME = 12;
        private const int WALK_SPEED = 48;
        private const int WALK_CHECK_DIRECTION_TIMER = 60;

        public override Xna.Point? StunStarsOffset => new Xna.Point(0, -1408);

        public FlectEntity(ViewManager viewManager, BaseView view)
            : base(viewManager, view, @"data/sprites/flect.txt")
        {
            // The first turn has no forced direction, so HandleTurnTimer turns it towards Keen's
            // side.
            Behavior = CreateTurnBehavior();
        }

        private IdleBehavior CreateTurnBehavior(int forceDirection = 0)
        {
            IdleBehavior behavior;

            behavior = new IdleBehavior(this, ANIMATION_TURN);
            // An X of 0 marks the turn as undecided, and HandleTurnTimer tests exactly that.
            behavior.SetAnimationDirection(new Xna.Point(forceDirection, 0));
            behavior.TimerDuration = TURN_TIME;
            // A forced turn ends one update earlier: 11 updates instead of 12.
            if (forceDirection != 0)
                behavior.TimerDuration--;
            behavior.OnTimer = HandleTurnTimer;

            return behavior;
        }

        private BehaviorEventResult HandleTurnTimer()
        {
            // If Keen has the same X, Math.Sign gives 0, the direction stays undecided and
            // CreateWalkBehavior picks a random sign.
            if (Behavior.AnimationDirection.X == 0)
                ((IdleBehavior)Behavior).SetAnimationDirection(new Xna.Point(Math.Sign(Keen.InternalPosition.X - InternalPosition.X), 0));
            // CreateWalkBehavior reads the current Behavior (this turn) for its direction, so the
            // new walk must be built before it is assigned.
            Behavior = CreateWalkBehavior();
            return BehaviorEventResult.Terminate;
        }

        private WalkBehavior CreateWalkBehavior()
        {
            WalkBehavior behavior;

            behavior = new WalkBehavior(this, ANIMATION_WALK);
            // Behavior here is still the previous turn behavior, not the new walk.
            if (Behavior.AnimationDirection.X == 0)
                behavior.Momentum = Randomizer.GetRandomSign() * WALK_SPEED;
            else
                behavior.Momentum = Math.Sign(Behavior.AnimationDirection.X) * WALK_SPEED;
            behavior.TimerDuration = WALK_CHECK_DIRECTION_TIMER;
            behavior.OnTimer = HandleWalkTimer;
            // Gaps and walls are handled the same way: a forced turn opposite to the direction
            // that was blocked.
            behavior.OnEncounterGap = direction => HandleWalkReachEdge(direction);
            behavior.OnEncounterWall = direction => HandleWalkReachEdge(direction);

            return behavior;
        }

        private BehaviorEventResult HandleWalkReachEdge(int direction)
        {
            Behavior = CreateTurnBehavior(-direction);
            return BehaviorEventResult.Terminate;
        }

        private BehaviorEventResult HandleWalkTimer()
        {
            WalkBehavior behavior;

            behavior = (WalkBehavior)Behavior;
            // Example: Momentum 48 with Keen to the left gives 1 against -1, so it turns. A Keen
            // at the same X gives 0, which also never matches, so it turns too.
            if (Math.Sign(behavior.Momentum) != Math.Sign(Keen.InternalPosition.X - InternalPosition.X))
            {
                Behavior = CreateTurnBehavior();
                return BehaviorEventResult.Terminate;
            }
            // Re-arms the timer so the direction check repeats every 60 updates while it walks.
            behavior.TimerDuration = WALK_CHECK_DIRECTION_TIMER;
            return BehaviorEventResult.Continue;
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            bool deathByShot;

            // Check collisions with player, with his raygun and with other entities.
            if (!Stunned)
            {
                deathByShot = false;
                // Pushing and reflecting happen only in the walk animation. While turning, any
                // colliding Keen shot simply stuns it through the else branch.
                if (Behavior.BaseAnimationName == ANIMATION_WALK)
                {
                    // Check pushing Keen aside.
                    if (Keen.ApplyClipping &&
                        !(AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left)) &&
                          AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right))))
                    {
                        // Overlapping Keen's left edge means Flect is on his left, so he is moved
                        // right one whole unit (64 internal units) at a time. This stops once he
                        // is clear or blocked on his right.
                        while (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Left)) &&
                            !Keen.IsObstructed(EntityHitboxEdge.Right, true, true))
                            Keen.InternalPosition = new Xna.Point(Keen.InternalPosition.X + 64, Keen.InternalPosition.Y);
                        // The mirror case moves Keen left. A blocked side ends each loop, so he
                        // can stay overlapping.
                        while (AbsoluteCollisionRectangle.Intersects(Keen.GetEdgeCheckRectangle(EntityHitboxEdge.Right)) &&
                            !Keen.IsObstructed(EntityHitboxEdge.Left, true, true))
                            Keen.InternalPosition = new Xna.Point(Keen.InternalPosition.X - 64, Keen.InternalPosition.Y);
                    }

                    // Check shot.
                    foreach (var shot in Parent.Children.Where(e => (e is ShotEntity se) && !se.IsDisappearing).Cast<ShotEntity>().
                        Where(se => se.AbsoluteCollisionRectangle.Intersects(AbsoluteCollisionRectangle)))
                        if (shot.Behavior is MomentumBehavior behavior &&
                            (behavior.Momentum.X != 0 || behavior.Momentum.Y != 0)) // Only score shot if it is currently moving.
                        {
                            // The XOR is true when facing and shot direction differ in sign, for
                            // example facing right (X ≥ 0) with a shot moving left. That means a
                            // horizontal shot coming at its front, and it is reversed except on
                            // Easy. Vertical shots are never reversed.
                            if (behavior.Momentum.Y == 0 && (Behavior.AnimationDirection.X < 0) ^ (behavior.Momentum.X < 0) && Difficulty != GameDifficulty.Easy)
                            {
                                // Marking the shot stops it from stunning this Flect if it
                                // overlaps again after being reversed.
                                shot.LastReflectEntity = this;
                                behavior.Momentum.X = -behavior.Momentum.X;
                            }
                            else
                            {
                                // Only Keen's shots count here, and not one this Flect has just
                                // reflected.
                                if (shot.LastReflectEntity != this && shot.Origin == ShotOrigin.Keen)
                                {
                                    shot.Destroy(playSound: false);
                                    // On Easy, a horizontal shot into its front is destroyed with
                                    // only a hit sound. Every other scored hit stuns.
                                    if (Difficulty != GameDifficulty.Easy || behavior.Momentum.Y != 0 || (Behavior.AnimationDirection.X < 0) == (behavior.Momentum.X < 0))
                                        deathByShot = true;
                                    else
                                        PlaySound("data/sound/shot_hit.ogg");
                                }
                            }
                        }
                }
                else if (!Stunned && DestroyAllCollidingKeenShots(true))
                    deathByShot = true;

                if (deathByShot)
                {
                    PlaySound("data/sound/shot_hit.ogg");
                    // Passes 0, where the other enemies in these files pass a revive time.
                    Stun(0);
                    return BehaviorEventResult.Terminate;
                }
            }
            return base.CheckCollisions(isFinalCheck);
        }
    }
}
