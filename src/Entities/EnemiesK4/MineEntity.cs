/*
 * Defines a mine whose travel comes from PathEntity. It supplies the move animation and a speed of
 * 80, or 56 on Easy. Touching Keen plays the explosion sound, kills him at the IgnoreDying force
 * level, and switches to a one-shot explode animation.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.EnemiesK4
{
    class MineEntity : PathEntity
    {
        private const int MOVEMENT_SPEED = 80;
        private const int MOVEMENT_SPEED_EASY = 56;
        private const string ANIMATION_MOVE = "Move";
        private const string ANIMATION_EXPLODE = "Explode";

        protected override string MoveAnimation => ANIMATION_MOVE;
        protected override int MoveSpeed
        {
            get
            {
                // Every difficulty other than Easy uses the faster speed.
                if (Difficulty != UserData.GameDifficulty.Easy) return MOVEMENT_SPEED;
                return MOVEMENT_SPEED_EASY;
            }
        }

        public override bool SuspendWhenOutsideView => false;
        public override Color? MinimapColor => MinimapView.ENEMY_COLOR;

        public MineEntity(ViewManager viewManager, BaseView view, Point internalPosition) : base(viewManager, view, "data/sprites/mine.txt", internalPosition) { }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // Requiring the move animation keeps the explosion from triggering a second time while
            // it plays.
            if (IsCollidingWith(Keen) && Behavior.BaseAnimationName == ANIMATION_MOVE)
            {
                PlaySound("data/sound/mine_explode.ogg");
                Keen.Die(KeenDeathForceLevel.IgnoreDying);
                Behavior = CreateExplodeBehavior();

                return BehaviorEventResult.Terminate;
            }

            return base.CheckCollisions(isFinalCheck);
        }

        private IdleBehavior CreateExplodeBehavior()
        {
            return new IdleBehavior(this, ANIMATION_EXPLODE, 0)
            {
                OnAnimationEnd = () =>
                {
                    // The mine removes itself once the explode animation finishes.
                    Remove = true;
                    return BehaviorEventResult.Terminate;
                }
            };
        }
    }
}
