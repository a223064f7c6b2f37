/*
 * Score pickup that adds Points to the gameplay view's score, registers its position and spawns a
 * collected effect animated by the point value.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Entities.Collectibles;

class PointsEntity : CollectibleEntity
{
    public readonly int Points;
    
    public PointsEntity(ViewManager viewManager, BaseView view, int points, int variant) : base(viewManager, view, "data/sprites/point_items.txt")
    {
        Points = points;

        // The animation name is the variant, a dash, then the points; for example, variant 2 worth
        // 500 gives "2-500".
        string pointString = variant.ToString() + "-" + points.ToString();

        Behavior = new IdleBehavior(this, pointString);
    }

    protected override void HandleCollected()
    {
        ((GameplayView)View).Score += Points;
        PlaySound("data/sound/points.ogg");
        Remove = true;

        ((GameplayView)View).RegisterCollectedItem(Position);

        CreateCollectedEntity("data/sprites/points_collected.txt", Points.ToString(), DISAPPEAR_MOVEMENT, DISAPPEAR_TIME);
    }
}
