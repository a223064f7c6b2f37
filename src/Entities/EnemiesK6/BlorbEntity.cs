/*
 * Drives a floating enemy that drifts diagonally at a constant speed, bounces off floors, ceilings
 * and walls, and kills Keen on contact. The constructor creates its single momentum behavior, and
 * each collision callback negates one axis of that behavior's momentum and plays the bounce sound.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
namespace GalaxyReimagined.Entities.EnemiesK6
{
    internal class BlorbEntity : GameEnemy
    {
        private const string ANIMATION_FLOAT = "Float";
        private const int SPEED = 32;

        public override bool WideVerticalCollisionDetection => true;

        public BlorbEntity(ViewManager viewManager, BaseView view) :  base(viewManager, view, "data/sprites/blorb.txt")
        {
            Behavior = CreateBounceBehavior();
        }

        private MomentumBehavior CreateBounceBehavior()
        {
            MomentumBehavior result = new MomentumBehavior(this, ANIMATION_FLOAT, 0);
            // An independent random sign per axis picks one of four diagonals, e.g. (32, -32).
            result.Momentum = new Point(SPEED * Randomizer.GetRandomSign(), SPEED * Randomizer.GetRandomSign());
            result.OnHitFloor = () =>
            {
                // Only the vertical component flips, so a floor hit turns (32, 32) into (32, -32)
                // and horizontal travel continues.
                result.Momentum.Y *= -1;
                PlaySound("data/sound/blorb_bounce.ogg");
                return BehaviorEventResult.Terminate;
            };
            result.OnHitCeiling = () =>
            {
                result.Momentum.Y *= -1;
                PlaySound("data/sound/blorb_bounce.ogg");
                return BehaviorEventResult.Terminate;
            };
            result.OnHitWall = (_) =>
            {
                result.Momentum.X *= -1;
                PlaySound("data/sound/blorb_bounce.ogg");
                return BehaviorEventResult.Terminate;
            };

            return result;
        }

        protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
        {
            // Keen's shots are not checked here, so this enemy has no stunned state of its own.
            if (IsCollidingWith(Keen))
            {
                Keen.Die();
            }

            return base.CheckCollisions(isFinalCheck);
        }
    }
}
