/*
 * Puts one Tilemap into the entity render order: its priority comes only from SetRenderPriority,
 * and each render passes DrawCondition and FrontSegment to Tilemap.Render so the map decides which
 * tiles are drawn.
 */
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GalaxyReimagined.Entities
{
	internal class TilemapRenderEntity : BaseEntity
	{
		public readonly Tilemap Tilemap;
		public Func<KeenTileInfo, bool> DrawCondition;
		public bool FrontSegment;
		private int _RenderPriority;

		public TilemapRenderEntity(ViewManager viewManager, BaseView view, Tilemap tilemap, bool frontSegment) : base(viewManager, view)
		{
			Tilemap = tilemap;
			FrontSegment = frontSegment;
		}

		protected override int RenderPriority => _RenderPriority;

		public void SetRenderPriority(int newPriority)
		{
			_RenderPriority = newPriority;
		}

		protected override void CustomRender(SpriteBatch spriteBatch, Rectangle viewArea)
		{
			base.CustomRender(spriteBatch, viewArea);

			Tilemap.Render(spriteBatch, viewArea, DrawCondition, FrontSegment);
		}

		/// <summary>
		/// Left empty so the base update is skipped and this entity only renders.
		/// </summary>
		protected override void DoUpdate()
		{
		}
	}
}
