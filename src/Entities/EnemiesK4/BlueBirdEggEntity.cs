/*
 * Holds an egg that breaks when Keen touches it or one of his shots hits it. Breaking spawns a
 * bird and three particle decorations at the egg's position. After that it stays as a broken shell
 * that no longer reacts and is drawn without clipping.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using System.Linq;

namespace GalaxyReimagined.Entities.EnemiesK4;

internal class BlueBirdEggEntity : BaseEntity
{
	private const string ANIMATION_INTACT = "Intact";

	private const string ANIMATION_BROKEN = "Broken";

	private const string ANIMATION_PARTICLES = "Particles";

	private const int PARTICLE_SPEED_X = 144;

	private const int PARTICLE_SPEED_Y = 176;

	public override bool ApplyClipping
	{
		get
		{
			// Clipping stays on until a behavior has been assigned.
			if (base.Behavior != null)
			{
				return base.Behavior.BaseAnimationName != ANIMATION_BROKEN;
			}
			return true;
		}
	}

	public override Color? MinimapColor => MinimapView.ENEMY_COLOR;

	public BlueBirdEggEntity(ViewManager viewManager, BaseView view)
		: base(viewManager, view, "data/sprites/egg.txt")
	{
		Behavior = new IdleBehavior(this, ANIMATION_INTACT, 0);
	}

	protected override BehaviorEventResult CheckCollisions(bool isFinalCheck)
	{
		if (Behavior.BaseAnimationName == ANIMATION_INTACT)
		{
			// The query is deferred, so each Any and the foreach loop run the filter again against
			// the current children.
			System.Collections.Generic.IEnumerable<ShotEntity> collidingShots = from c in base.Parent.Children
				let shotEntity = c as ShotEntity
				where shotEntity != null && shotEntity.Origin == ShotOrigin.Keen && !shotEntity.IsDisappearing && IsCollidingWith(shotEntity)
				select shotEntity;
			// A dying Keen doesn't break the egg.
			if ((IsCollidingWith(Keen) && !Keen.IsDying) || collidingShots.Any())
			{
				Behavior = new IdleBehavior(this, ANIMATION_BROKEN, 0);
				// Shots are destroyed silently, and a single hit sound plays however many shots
				// struck.
				if (collidingShots.Any())
				{
					PlaySound("data/sound/shot_hit.ogg");
					foreach (ShotEntity shot in collidingShots)
					{
						shot.Destroy(playSound: false);
					}
				}
				BlueBirdEntity blueBirdEntity = new BlueBirdEntity(ViewManager, View, InternalPosition, gracePeriod: true);
				blueBirdEntity.SetParent(base.Parent);
				// The values -1, 0 and 1 give three particles with X momentum -144, 0 and 144. All
				// three start with 176 upward momentum and gain 8 downward momentum per update.
				for (int i = -1; i <= 1; i++)
				{
					DecorationEntity decorationEntity = new DecorationEntity(ViewManager, View, "data/sprites/egg_particles.txt");
					MomentumBehavior particleBehavior = new MomentumBehavior(decorationEntity, ANIMATION_PARTICLES, 0);
					decorationEntity.Behavior = particleBehavior;
					// Each particle starts on a random frame of its animation.
					particleBehavior.SetAnimationFrameIndex(Randomizer.GetRandomValue(0, decorationEntity.SpriteInstance.RawFrameCount - 1));
					particleBehavior.Momentum = new Point(i * PARTICLE_SPEED_X, -PARTICLE_SPEED_Y);
					particleBehavior.Acceleration = new Point(0, 8);
					particleBehavior.OnHitCeiling = delegate
					{
						particleBehavior.Momentum.Y = 0;
						return BehaviorEventResult.Continue;
					};
					particleBehavior.OnHitWall = delegate
					{
						particleBehavior.Momentum.X = 0;
						return BehaviorEventResult.Continue;
					};
					// A particle stops completely on landing and stays where it fell.
					particleBehavior.OnHitFloor = delegate
					{
						particleBehavior.Momentum = new Point(0, 0);
						return BehaviorEventResult.Terminate;
					};
					decorationEntity.InternalPosition = InternalPosition;
					decorationEntity.SetParent(base.Parent);
				}
			}
		}
		return base.CheckCollisions(isFinalCheck);
	}
}
