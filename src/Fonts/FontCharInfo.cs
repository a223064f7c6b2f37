/*
 * Holds one font character's texture rectangle, a special-behavior value, and two integer arrays
 * whose shared length is the constructor's checkpoint count.
 */
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Fonts
{
    class FontCharInfo
    {
        public Rectangle TextureRegion;
        public readonly int[] StartPoints;
        public readonly int[] EndPoints;
        public CharacterSpecialBehavior SpecialBehavior;

        public FontCharInfo(int checkpoints)
        {
            StartPoints = new int[checkpoints];
            EndPoints = new int[checkpoints];
        }
    }
}
