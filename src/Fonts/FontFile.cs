using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;
using System;
using GalaxyReimagined.Files;


namespace GalaxyReimagined.Fonts {
	/// <summary>
	/// Methods for loading font files and saving FontFiles.
	/// </summary>
	static class FontFile {
		//
		// Methods
		//
		/// <summary>
		/// Save a font to disk as a FontFile and a PNG.
		/// Example of metainfo filename: ExampleFont.fnt
		/// </summary>
		public static void SaveAllFontFiles (string metainfoFilename, GameFont font) {
			// Save a font to disk as a FontFile and a png.
			SaveFontToFile(metainfoFilename, font);
			// The PNG sits next to the metainfo with only the extension changed, for example
			// ExampleFont.fnt pairs with ExampleFont.png, which is the name the loader expects.
			using (FileStream stream = new FileStream(Path.ChangeExtension(metainfoFilename, ".png"), FileMode.Create)) {
				font.FontTexture.SaveAsPng(stream, font.FontTexture.Width, font.FontTexture.Height);
			}
		}
		/// <summary>
		/// Load a font from disk as a FontFile and a PNG.
		/// Example of metainfo filename: ExampleFont.fnt
		/// </summary>
		public static GameFont LoadAllFontFiles (GraphicsDevice graphicsDevice, string metainfoFilename) {
			// Load a font from disk. (Load a FontFile and a png.)
			GameFont font = new GameFont(Texture2D.FromFile(graphicsDevice, Path.ChangeExtension(metainfoFilename, ".png")));
			// The texture comes first because GameFont takes it in its constructor; the metainfo
			// then overwrites the default space, tab and newline entries only where the file
			// defines the same character.
			LoadFontFromFile(metainfoFilename, font);
			return font;
		}
		/// <summary>
		/// Load font metainfo from a file on disk into a GameFont.
		/// Load the png separately.
		/// </summary>
		public static void LoadFontFromFile (string filename, GameFont font) {
			LoadFontFromDataItem(DataItemReader.LoadFromFile(filename), font);
		}
		/// <summary>
		/// Load font metainfo from a stream into a GameFont.
		/// Load the png separately.
		/// </summary>
		public static void LoadFontFromStream (Stream stream, GameFont font) {
			LoadFontFromDataItem(DataItemReader.LoadFromStream(stream), font);
		}
		/// <summary>
		/// Load font metainfo from a series of text lines into a GameFont.
		/// Load the png separately.
		/// </summary>
		public static void LoadFontFromStrings (IEnumerable<string> strings, GameFont font) {
			LoadFontFromDataItem(DataItemReader.LoadFromStrings(strings), font);
		}
		/// <summary>
		/// Load font metainfo from a data item into a GameFont.
		/// Load the png separately.
		/// </summary>
		public static void LoadFontFromDataItem (DataItem dataItem, GameFont font) {
			// Load main values.
			font.InternalSize = dataItem.GetChildValueInt(FontFile.IDENTIFIER_INTERNAL_SIZE, 0);
			// Missing or unparsable values default to 0, which makes every line stack at the same
			// height and removes the gap between characters.
			font.LineHeight = dataItem.GetChildValueInt(FontFile.IDENTIFIER_LINE_HEIGHT, 0);
			font.Padding = dataItem.GetChildValueInt(FontFile.IDENTIFIER_PADDING, 0);
			// Indexing [0] keeps only the first character, and an entry that is present but empty
			// throws instead of using the "?" fallback.
			font.FallbackCharacter = dataItem.GetChildValue(FontFile.IDENTIFIER_FALLBACK_CHARACTER, "?")[0];
			// Load character definitions.
			foreach (DataItem characterDataItem in dataItem.GetChildren(FontFile.IDENTIFIER_CHARACTER)) {
				// Each definition gets its own FontCharInfo, so characters never share checkpoint
				// arrays.
				FontCharInfo info = new FontCharInfo(GameFont.CHECKPOINT_COUNT);
				// A missing or malformed region becomes a zero-sized rectangle, because a null
				// fallback resolves to (0,0,0,0).
				info.TextureRegion    = characterDataItem.GetChildValueRectangle(FontFile.IDENTIFIER_TEXTURE_REGION, null);
				// Split on an empty string yields one empty element, so a missing checkpoint list
				// makes int.Parse throw; the list must hold at least CHECKPOINT_COUNT
				// comma-separated integers, and any extras are ignored.
				string[] startStrings = characterDataItem.GetChildValue(FontFile.IDENTIFIER_CHECKPOINTS_START, "").Split(',');
				string[] endStrings   = characterDataItem.GetChildValue(FontFile.IDENTIFIER_CHECKPOINTS_END, "").Split(',');
				for (int i = 0; i < GameFont.CHECKPOINT_COUNT; i++) {
					info.StartPoints[i] = int.Parse(startStrings[i]);
					info.EndPoints[i]   = int.Parse(endStrings[i]);
				}
				info.SpecialBehavior  = characterDataItem.GetChildValueEnum(FontFile.IDENTIFIER_SPECIAL_BEHAVIOR, CharacterSpecialBehavior.None);
				// The character code is read as an integer and cast to char, so values above 65535
				// wrap and a missing CHARACTER entry maps to code 0; a later entry with the same
				// code replaces an earlier one.
				font.SetCharacterInfo((char)characterDataItem.GetChildValueInt(FontFile.IDENTIFIER_CHARACTER, 0), info);
			}
		}
		/// <summary>
		/// Save font metainfo to a file on disk from a GameFont.
		/// Save the png separately.
		/// </summary>
		public static void SaveFontToFile (string filename, GameFont font) {
			DataItem dataItem = new DataItem();
			SaveFontToDataItem(dataItem, font);
			DataItemWriter.SaveToFile(filename, dataItem);
		}
		/// <summary>
		/// Save font metainfo to a stream from a GameFont.
		/// Save the png separately.
		/// </summary>
		public static void SaveFontToStream (Stream stream, GameFont font) {
			DataItem dataItem = new DataItem();
			SaveFontToDataItem(dataItem, font);
			DataItemWriter.SaveToStream(stream, dataItem);
		}
		/// <summary>
		/// Save font metainfo to a series of text lines from a GameFont.
		/// Save the png separately.
		/// </summary>
		public static List<string> SaveFontToStrings (GameFont font) {
			DataItem dataItem = new DataItem();
			SaveFontToDataItem(dataItem, font);
			return DataItemWriter.SaveToStrings(dataItem);
		}
		/// <summary>
		/// Save font metainfo to a data item from a GameFont.
		/// Save the png separately.
		/// </summary>
		public static void SaveFontToDataItem (DataItem dataItem, GameFont font) {
			// Save main values.
			dataItem.SetChildValueInt(FontFile.IDENTIFIER_INTERNAL_SIZE, font.InternalSize);
			dataItem.SetChildValueInt(FontFile.IDENTIFIER_LINE_HEIGHT, font.LineHeight);
			dataItem.SetChildValueInt(FontFile.IDENTIFIER_PADDING, font.Padding);
			dataItem.SetChildValue(FontFile.IDENTIFIER_FALLBACK_CHARACTER, font.FallbackCharacter.ToString());
			// DefinedChars also lists the built-in space, tab, newline and carriage-return
			// entries, so saved files always include them.
			foreach (char c in font.DefinedChars) {
				// Save character definitions.
				DataItem characterDataItem = dataItem.AddChildSectionDataItem(FontFile.IDENTIFIER_CHARACTER);
				FontCharInfo info = font.GetCharacterInfo(c);
				// The character is written as its integer code, so control characters such as tab
				// or newline survive the text format.
				characterDataItem.SetChildValueInt(FontFile.IDENTIFIER_CHARACTER, c);
				characterDataItem.SetChildValueRectangle(FontFile.IDENTIFIER_TEXTURE_REGION, info.TextureRegion);
				characterDataItem.SetChildValue(FontFile.IDENTIFIER_CHECKPOINTS_START,      String.Join(',', info.StartPoints));
				characterDataItem.SetChildValue(FontFile.IDENTIFIER_CHECKPOINTS_END,        String.Join(',', info.EndPoints));
				// Only non-default behaviors are written; the loader treats a missing SPECIAL
				// entry as None, so round trips keep the same value.
				if (info.SpecialBehavior != CharacterSpecialBehavior.None) {
					characterDataItem.SetChildValueEnum(FontFile.IDENTIFIER_SPECIAL_BEHAVIOR, info.SpecialBehavior);
				}
			}
		}
		
		
		//
		// Constants
		//
		public const string IDENTIFIER_INTERNAL_SIZE      = "INTERNAL_SIZE";
		public const string IDENTIFIER_LINE_HEIGHT        = "LINE_HEIGHT";
		public const string IDENTIFIER_PADDING            = "PADDING";
		public const string IDENTIFIER_FALLBACK_CHARACTER = "FALLBACK";
		public const string IDENTIFIER_CHARACTER          = "CHARACTER";
		public const string IDENTIFIER_TEXTURE_REGION     = "SOURCE_REGION";
		public const string IDENTIFIER_CHECKPOINTS_START  = "CHECKPOINTS_START";
		public const string IDENTIFIER_CHECKPOINTS_END    = "CHECKPOINTS_END";
		public const string IDENTIFIER_SPECIAL_BEHAVIOR   = "SPECIAL";
	}
}
