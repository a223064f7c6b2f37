/*
 * Stores sprites as image files plus a DataItem metainfo file. A single sheet uses the metainfo
 * name with a .png extension, and several sheets use numbered files such as name-000.png. On load,
 * numbered sheets are probed from 000 upward, with a fall back to the single .png when none exist.
 * The metainfo holds ANIMATION sections with NAME, LOOP_BEHAVIOR and FPS values and nested FRAME
 * sections. The file, stream and string entry points all go through the DataItem methods.
 */
namespace GalaxyReimagined.Sprites
{
	using System.Collections.Generic;
	using System.IO;
	using GalaxyReimagined.Files;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;

	internal static class SpriteFile
	{
		public const string IDENTIFIER_ANIMATION = "ANIMATION";
		public const string IDENTIFIER_ANIMATION_NAME = "NAME";
		public const string IDENTIFIER_ANIMATION_LOOP_BEHAVIOR = "LOOP_BEHAVIOR";
		public const string IDENTIFIER_ANIMATION_IDEAL_FPS = "FPS";

		public const string IDENTIFIER_FRAME = "FRAME";
		public const string IDENTIFIER_FRAME_SHEET_INDEX = "SHEET";
		public const string IDENTIFIER_FRAME_SOURCE_REGION = "SOURCE_REGION";
		public const string IDENTIFIER_FRAME_HOTSPOT = "HOTSPOT";
		public const string IDENTIFIER_FRAME_HITBOX = "HITBOX";

		public static void SaveAllSpriteFiles(string metainfoFilename, Sprite sprite)
		{
			// A single sheet takes the plain .png name, which is the name the loader falls back to
			// when no numbered sheet exists.
			if (sprite.Spritesheets.Length == 1)
			{
				using FileStream fs = new(Path.ChangeExtension(metainfoFilename, ".png"), FileMode.Create);
				sprite.Spritesheets[0].SaveAsPng(fs, sprite.Spritesheets[0].Width, sprite.Spritesheets[0].Height);
			}
			else
			{
				// Index i in Spritesheets becomes file suffix i, so the SheetIndex values of the
				// frames stay valid after a reload.
				for (int i = 0; i < sprite.Spritesheets.Length; i++)
				{
					using FileStream fs = new(GetSheetFilename(metainfoFilename, i), FileMode.Create);
					sprite.Spritesheets[i].SaveAsPng(fs, sprite.Spritesheets[i].Width, sprite.Spritesheets[i].Height);
				}
			}

			// The images are written before the metainfo, which is written with SaveSpriteToFile.
			SpriteFile.SaveSpriteToFile(metainfoFilename, sprite);
		}

		/// <summary>
		/// "name-000.png" for sheet 0 of "name.txt".
		/// </summary>
		private static string GetSheetFilename(string metainfoFilename, int index) =>
			Path.ChangeExtension(metainfoFilename, null) + "-" + index.ToString("D3") + ".png";

		public static Sprite LoadAllSpriteFiles(GraphicsDevice graphicsDevice, string metainfoFilename)
		{
			List<Texture2D> textures = [];

			int count = 0;
			// Probing stops at the first missing number, so with name-000, name-001 and name-003
			// present only two sheets load.
			while (File.Exists(GetSheetFilename(metainfoFilename, count)))
			{
				textures.Add(Texture2D.FromFile(graphicsDevice, GetSheetFilename(metainfoFilename, count)));
				count++;
			}
			// Reached only when no numbered sheet exists, so a sprite always gets at least one
			// texture if the plain .png is present.
			if (count == 0)
			{
				textures.Add(Texture2D.FromFile(graphicsDevice, Path.ChangeExtension(metainfoFilename, ".png")));
			}

			Sprite sprite = new(graphicsDevice, textures.ToArray());
			SpriteFile.LoadSpriteFromFile(metainfoFilename, sprite);

			return sprite;
		}

		public static void LoadSpriteFromFile(string filename, Sprite sprite)
		{
			LoadSpriteFromDataItem(DataItemReader.LoadFromFile(filename), sprite);
		}

		public static void LoadSpriteFromStream(Stream stream, Sprite sprite)
		{
			LoadSpriteFromDataItem(DataItemReader.LoadFromStream(stream), sprite);
		}

		public static void LoadSpriteFromStrings(IEnumerable<string> strings, Sprite sprite)
		{
			LoadSpriteFromDataItem(DataItemReader.LoadFromStrings(strings), sprite);
		}

		public static void LoadSpriteFromDataItem(DataItem dataItem, Sprite sprite)
		{
			// Animations are appended to the sprite's list without clearing it, so loading twice
			// into one Sprite duplicates them.
			foreach (DataItem animationSection in dataItem.GetChildren(SpriteFile.IDENTIFIER_ANIMATION))
			{
				AnimationInfo animation = new()
				{
					Name = animationSection.GetChildValue(SpriteFile.IDENTIFIER_ANIMATION_NAME, ""),
					LoopBehavior = animationSection.GetChildValueEnum(
						SpriteFile.IDENTIFIER_ANIMATION_LOOP_BEHAVIOR, SpriteLoopBehavior.StopOnFinalFrame),
					IdealFramesPerSecond = animationSection.GetChildValueInt(SpriteFile.IDENTIFIER_ANIMATION_IDEAL_FPS, 0),
				};
				sprite.Animations.Add(animation);

				// Frames keep file order, and that order is the frame index used in rendering.
				foreach (DataItem frameSection in animationSection.GetChildren(SpriteFile.IDENTIFIER_FRAME))
				{
					FrameInfo frame = new()
					{
						SheetIndex = frameSection.GetChildValueInt(SpriteFile.IDENTIFIER_FRAME_SHEET_INDEX, 0),
						SourceRectangle = frameSection.GetChildValueRectangle(SpriteFile.IDENTIFIER_FRAME_SOURCE_REGION, null),
						Hotspot = frameSection.GetChildValuePoint(SpriteFile.IDENTIFIER_FRAME_HOTSPOT, null),
						Hitbox = frameSection.GetChildValueRectangle(SpriteFile.IDENTIFIER_FRAME_HITBOX, null)
					};
					animation.Frames.Add(frame);
				}
			}
		}

		public static void SaveSpriteToFile(string filename, Sprite sprite)
		{
			DataItem dataItem = new();
			SpriteFile.SaveSpriteToDataItem(dataItem, sprite);

			DataItemWriter.SaveToFile(filename, dataItem);
		}

		public static void SaveSpriteToStream(Stream stream, Sprite sprite)
		{
			DataItem dataItem = new();
			SpriteFile.SaveSpriteToDataItem(dataItem, sprite);

			DataItemWriter.SaveToStream(stream, dataItem);
		}

		public static List<string> SaveSpriteToStrings(Sprite sprite)
		{
			DataItem dataItem = new();
			SpriteFile.SaveSpriteToDataItem(dataItem, sprite);

			return DataItemWriter.SaveToStrings(dataItem);
		}

		public static void SaveSpriteToDataItem(DataItem dataItem, Sprite sprite)
		{
			foreach (AnimationInfo animation in sprite.Animations)
			{
				// Each animation and frame gets its own repeated section, so the order in the list
				// is kept in the file.
				DataItem animationSection = dataItem.AddChildSectionDataItem(SpriteFile.IDENTIFIER_ANIMATION);
				animationSection.SetChildValue(SpriteFile.IDENTIFIER_ANIMATION_NAME, animation.Name);
				animationSection.SetChildValueEnum(SpriteFile.IDENTIFIER_ANIMATION_LOOP_BEHAVIOR, animation.LoopBehavior);
				animationSection.SetChildValueInt(SpriteFile.IDENTIFIER_ANIMATION_IDEAL_FPS, animation.IdealFramesPerSecond);

				foreach (FrameInfo frame in animation.Frames)
				{
					DataItem frameSection = animationSection.AddChildSectionDataItem(SpriteFile.IDENTIFIER_FRAME);
					frameSection.SetChildValueInt(SpriteFile.IDENTIFIER_FRAME_SHEET_INDEX, frame.SheetIndex);
					frameSection.SetChildValueRectangle(SpriteFile.IDENTIFIER_FRAME_SOURCE_REGION, frame.SourceRectangle);
					frameSection.SetChildValuePoint(SpriteFile.IDENTIFIER_FRAME_HOTSPOT, frame.Hotspot);

					// An empty hitbox is left out, and loading then takes the default for the
					// missing key.
					if (frame.Hitbox.Width > 0 && frame.Hitbox.Height > 0)
					{
						frameSection.SetChildValueRectangle(SpriteFile.IDENTIFIER_FRAME_HITBOX, frame.Hitbox);
					}
				}
			}
		}
	}

}
