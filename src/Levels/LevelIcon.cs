using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Levels
{
    /// <summary>
    /// An icon that is displayed within a <see cref="Level"/> - examples include a door that leads to a different level.
    /// </summary>
    internal struct LevelIcon
    {
        /// <summary>
        /// The first icon value that links to a level.
        /// </summary>
        private const int LINK_START = 192;

        /// <summary>
        /// The position of the icon.
        /// </summary>
        public Point Position;

        /// <summary>
        /// The value of the icon.
        /// </summary>
        public IconValues Value;

        /// <summary>
        /// What level index this level icon links to.
        /// </summary>
        public int Link
        {
            get
            {
                // Values from 192 upward encode a level link: 192 links to level 0 and 200 to
                // level 8. Anything lower has no link.
                if ((int) Value >= LINK_START)
                    return (int) Value - LINK_START;
                return -1;
            }
            set
            {
                // A negative link clears the icon to None, which the level loader drops.
                if (value < 0)
                {
                    Value = IconValues.None;
                    return;
                }

                Value = (IconValues) (LINK_START + value);
            }
        }
    }
}
