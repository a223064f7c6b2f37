namespace GalaxyReimagined.Entities.Game;

using Microsoft.Xna.Framework;
using Views;

/// <summary>
/// Dummy Entity used to detect whether a player can attach a grappling hook to a spot.
/// </summary>
/// <seealso cref="BaseEntity" />
internal class HookPointEntity(ViewManager viewManager, BaseView view)
    : BaseEntity(viewManager, view)
{
    #region Properties

    /// <summary>
    /// A 16×16 box that sits above the point and is centred horizontally on it.
    /// </summary>
    public override Rectangle CollisionRectangle => new(-8, -16, 16, 16) ;
    /// <summary>
    /// Ignores clipping and stays active off-screen so a thrown hook can always detect it.
    /// </summary>
    public override bool ApplyClipping => false ;
    public override bool SuspendWhenOutsideView => false ;

    #endregion
}
