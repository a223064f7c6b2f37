/*
 * Tool pickup that gives the stunner by setting Keen.StunnerAmmo, replacing any previous value.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.UserData;
using GalaxyReimagined.Views;

namespace GalaxyReimagined.Entities.Collectibles;

class StunnerEntity : ToolEntity
{
    public StunnerEntity(ViewManager viewManager, BaseView view) : base(viewManager, view, "data/sprites/stunner.txt") { }

    protected override string DialogueBank => "PopupStunner";

    protected override void SetCollectibleStatus()
    {
        // Base of 5 adjusted by difficulty: Easy gives 6, Normal 5, Hard 4, and any other value 5.
        Keen.StunnerAmmo = 5 + Difficulty switch
        {
            GameDifficulty.Easy => 1,
            GameDifficulty.Normal => 0,
            GameDifficulty.Hard => -1,
            _ => 0
        };
    }
}
