using GalaxyReimagined.Entities;
using GalaxyReimagined.Input;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalaxyReimagined.Views
{
    /// <summary>
    /// An overview of the whole level: its terrain from the solidity map and one dot per entity
    /// that has a minimap colour. Any confirm or cancel key closes it.
    /// </summary>
    internal class MinimapView : BaseView
    {
        public static readonly Color KEEN_COLOR = Palette.Yellow;
        public static readonly Color LINDSEY_COLOR = Palette.LightMagenta;
        public static readonly Color ENEMY_COLOR = Palette.LightRed;
        public static readonly Color SWITCH_COLOR = Palette.Cyan;
        public static readonly Color GOPLAT_COLOR = Palette.Brown;
        public static readonly Color LIFE_OR_AMMO_COLOR = Palette.LightGreen;
        public static readonly Color POINT_ITEM_COLOR = Palette.White;
        private static readonly Color SOLID_COLOR = Palette.DarkGrey;
        private static readonly Color PLATFORM_COLOR = Palette.LightGrey;
        private static readonly Color BORDER_COLOR = Palette.DarkBlue;

        private readonly GameplayView _Gameplay;
        private readonly BaseEntity _Entities;
        private readonly int _Scale;
        private readonly Point _Offset;
        private readonly HashSet<Point> _Excluded;
        private readonly HashSet<Point> _Borders;

        protected override bool HasFade => false;

        public MinimapView(ViewManager viewManager, GameplayView gameplay, BaseEntity entities) : base(viewManager)
        {
            _Gameplay = gameplay;
            _Entities = entities;
            Level level = gameplay.Level;
            _Scale = Math.Max(1, Math.Min(CanvasSize.X / level.Width, CanvasSize.Y / level.Height));
            _Offset = new((CanvasSize.X - level.Width * _Scale) / 2, (CanvasSize.Y - level.Height * _Scale) / 2);
            _Excluded = level.Icons.Where(i => i.Value == IconValues.ExcludeFromMinimap).Select(i => i.Position).ToHashSet();
            _Borders = level.Icons.Where(i => i.Value == IconValues.TreatAsBorderOnMinimap).Select(i => i.Position).ToHashSet();
        }

        protected override void DoInitialize()
        {
        }

        protected override void DoPreEntityUpdate()
        {
            if (MappedInput.GetStatus(KeyFunctions.Cancel) == ButtonStatus.Pressed || Constants.CONFIRM_KEYS.Any(k => MappedInput.GetStatus(k) == ButtonStatus.Pressed))
                Finished = true;
        }

        /// <summary>
        /// The entities to draw as dots, lowest priority first so that Keen ends up on top.
        /// </summary>
        public IEnumerable<BaseEntity> GetDots() => _Entities.Children.Where(e => e.MinimapColor != null && !e.Remove && !e.Hidden).OrderBy(e => e.MinimapPriority);

        protected override void DoPreEntityRender()
        {
            Level level = _Gameplay.Level;
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp);
            for (int y = 0; y < level.Height; y++)
                for (int x = 0; x < level.Width; x++)
                {
                    if (_Excluded.Contains(new Point(x, y)))
                        continue;
                    TileSolidity solidity = _Gameplay.SolidityMap[x * Tileset.TILE_SIZE + Tileset.TILE_SIZE / 2, y * Tileset.TILE_SIZE + Tileset.TILE_SIZE / 2];
                    Color? color = _Borders.Contains(new Point(x, y)) ? BORDER_COLOR : solidity switch
                    {
                        TileSolidity.Solid => SOLID_COLOR,
                        TileSolidity.Platform => PLATFORM_COLOR,
                        _ => null,
                    };
                    if (color != null)
                        SpriteBatch.Draw(Graphics.Pixel, new Rectangle(_Offset.X + x * _Scale, _Offset.Y + y * _Scale, _Scale, _Scale), color.Value);
                }
            foreach (BaseEntity entity in GetDots())
            {
                Point dot = _Offset + new Point(entity.Position.X * _Scale / Tileset.TILE_SIZE, (entity.Position.Y - 1) * _Scale / Tileset.TILE_SIZE);
                SpriteBatch.Draw(Graphics.Pixel, new Rectangle(dot.X - 1, dot.Y - 1, Math.Max(2, _Scale), Math.Max(2, _Scale)), entity.MinimapColor!.Value);
            }
            SpriteBatch.End();
        }
    }
}
