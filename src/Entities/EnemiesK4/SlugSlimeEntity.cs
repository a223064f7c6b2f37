/*
 * A slime puddle that kills Keen on contact for NORMAL_TIME, then plays a harmless fade for
 * FADE_TIME and marks itself for removal. _Fading is set when the fade begins, and it is what
 * switches off the deadly contact.
 */
namespace GalaxyReimagined.Entities.EnemiesK4;

using Behaviors;
using Entities.Game;
using Views;

/// <summary>
/// Slime left behind by Slug enemies.
/// </summary>
internal class SlugSlimeEntity : BaseEntity {
    private const int NORMAL_TIME = 300;
    private const int FADE_TIME = 60;

    private const string ANIMATION_NORMAL = "Normal";
    private const string ANIMATION_FADE = "Fade";

    private bool _Fading;

    public override bool SuspendWhenOutsideView => false;

    // constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SlugSlimeEntity"/> class.
    /// </summary>
    public SlugSlimeEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/slug_slime.txt") {
        this.Behavior = new IdleBehavior(this, SlugSlimeEntity.ANIMATION_NORMAL, 0);
        this.Behavior.TimerDuration = SlugSlimeEntity.NORMAL_TIME;
        this.Behavior.OnTimer = this.BeginFade;
    }

    /// <summary>
    /// Swaps in the fade behavior with its own timer, and that second timer's callback sets Remove.
    /// </summary>
    private BehaviorEventResult BeginFade() {
        this._Fading = true;
        this.Behavior = new IdleBehavior(this, SlugSlimeEntity.ANIMATION_FADE, 0);
        this.Behavior.TimerDuration = SlugSlimeEntity.FADE_TIME;
        this.Behavior.OnTimer = () => {
            this.Remove = true;
            return BehaviorEventResult.Terminate;
        };

        return BehaviorEventResult.Terminate;
    }

    // override functions
    protected override BehaviorEventResult CheckCollisions(bool isFinalCheck) {
        // Contact kills only before fading, and base collision handling is never called here.
        if (!this._Fading) {
            if (this.IsCollidingWith(this.Keen)) {
                this.Keen.Die(KeenDeathForceLevel.None, false, KeenDeath.Normal);
            }
        }

        return BehaviorEventResult.Continue;
    }
}
