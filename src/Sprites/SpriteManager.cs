/*
 * Caches Sprites by metainfo filename, loading them through SpriteFile on first request so all
 * instances share textures and animation data. Purge removes every cached sprite that is not used
 * by the given entities or any of their descendants.
 */
namespace GalaxyReimagined.Sprites
{
	using System.Collections.Generic;
	using System.Linq;
	using GalaxyReimagined.Entities;
	using Microsoft.Xna.Framework.Graphics;

	internal class SpriteManager
	{
		private readonly GraphicsDevice _GraphicsDevice;

		private readonly Dictionary<string, Sprite> _Sprites = [];

		public SpriteManager(GraphicsDevice graphicsDevice)
		{
			this._GraphicsDevice = graphicsDevice;
		}

		public void LoadSprite(string filename, bool reload = false)
		{
			// With reload, the cached entry is dropped so the next step reads the files again;
			// without it, an existing entry is kept.
			if (reload && this._Sprites.ContainsKey(filename))
			{
				this._Sprites.Remove(filename);
			}
			if (!this._Sprites.ContainsKey(filename))
			{
				this._Sprites.Add(filename, SpriteFile.LoadAllSpriteFiles(this._GraphicsDevice, filename));
			}
		}

		/// <summary>
		/// Loads the sprite on a cache miss, so the dictionary lookup below always finds the key.
		/// </summary>
		public Sprite GetSprite(string filename)
		{
			if (!this._Sprites.ContainsKey(filename))
			{
				this.LoadSprite(filename);
			}
			return this._Sprites[filename];
		}

		public SpriteInstance GetSpriteInstance(string filename)
		{
			return new SpriteInstance(this.GetSprite(filename));
		}

		public void Purge(params BaseEntity[] keepEntities)
		{
			List<Sprite> exclusionList = [];

			// Walks each entity's Children tree so that sprites used by nested entities are also
			// kept.
			void AddEntityRecursive(BaseEntity addEntity)
			{
				if (addEntity.Sprite != null)
				{
					exclusionList.Add(addEntity.Sprite);
				}
				foreach (BaseEntity child in addEntity.Children)
				{
					AddEntityRecursive(child);
				}
			}
			foreach (BaseEntity entity in keepEntities)
			{
				AddEntityRecursive(entity);
			}

			exclusionList = [.. exclusionList.Distinct()];

			// Keys are copied to an array first because removing from the dictionary while
			// enumerating its Keys throws.
			foreach (string filename in this._Sprites.Keys.ToArray())
			{
				// Matching is by Sprite reference, so a sprite stays cached only when a kept
				// entity holds that same object.
				if (!exclusionList.Contains(this._Sprites[filename]))
				{
					this._Sprites.Remove(filename);
				}
			}
		}
	}

}
