using System;
using System.Collections.Generic;
using System.Linq;
using GalaxyReimagined.Files;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace GalaxyReimagined.Fonts {
	/// <summary>
	/// Holds per-character metrics indexed by char code, then lays text out with checkpoint-based
	/// spacing. Each entry sits at its own code, and a null slot means the character is undefined.
	/// </summary>
	class GameFont {
		//
		// Constructors
		//
		public GameFont (Texture2D fontTexture) {
			this.FontTexture = fontTexture;
			this.SetDefaultCharInfos();
		}
		
		
		//
		// Properties
		//
		/// <summary>
		/// Get an array of the characters that have defined CharInfos.
		/// </summary>
		public char[] DefinedChars {
			get {
				// Characters are collected in ascending code order, so saved files always list
				// them in that order.
				List<char> chars = new List<char>(this._CharacterInfos.Length);
				for (int i = 0; i < this._CharacterInfos.Length; i++) {
					if (this._CharacterInfos[i] != null) {
						chars.Add((char)i);
					}
				}
				return chars.ToArray();
			}
		}
		
		
		//
		// Methods
		//
		/// <summary>
		/// Render a single line of text into spriteBatch.
		/// 
		/// The position at which the text will be rendered depends on the alignments.
		/// For example, if the text is centered, then it will be horizontally centered around position. 
		/// 
		/// Horizontal alignment can be -1 (Left), 0 (Center), or 1 (Right).
		/// Vertical alignment can be -1 (Top), 0 (Center), or 1 (Bottom).
		/// </summary>
		public void RenderSingleLine (SpriteBatch spriteBatch, string text, Point position, int horzAlignment, int vertAlignment, Color color) {
			// An empty line returns early so that alignment never measures an empty string.
			if (text.Length == 0) { return; }
			// Align.
			if (horzAlignment >= 0) {
				int width = this.GetSingleLineWidth(text);
				if (horzAlignment == 0) {
					position.X -= width / 2;
				} else if (horzAlignment > 0) {
					position.X -= width;
				}
			}
			if (vertAlignment >= 0) {
				if (vertAlignment == 0) {
					// With LineHeight 15, centering moves the line up by 7 because integer
					// division drops the remainder.
					position.Y -= this.LineHeight / 2;
				} else if (vertAlignment > 0) {
					position.Y -= this.LineHeight;
				}
			}
			// Render single line of text.
			InternalRenderSingleLine(spriteBatch, text, position, color);
		}
		/// <summary>
		/// Get the width that the rendering of text would have.
		/// </summary>
		public int GetSingleLineWidth (string text) {
			if (text.Length == 0) {
				return 0;
			} else {
				// Set up entries.
				FontRenderEntry[] entries = this.MakeEntriesForSingleLine(text, new Point(0, 0));
				// Measure text.
				// First check if any entry was not an ignored character.
				// Then, if there was, return the right value of the last non-ignored entry.
				// Otherwise, return 0.
				if (entries.Any(e => !e.Ignore)) {
					// Ignored entries such as newlines keep a default destination rectangle, so
					// they must be skipped; the width ends at the right edge of the last drawn or
					// whitespace entry. Because entries are built from x = 0, the result is that
					// right edge.
					FontRenderEntry entry = entries.Last(e => !e.Ignore); // Furthest-right entry that was not ignored.
					return entry.Destination.Right;
				} else {
					return 0;
				}
			}
		}
		/// <summary>
		/// Render lines of text.
		/// 
		/// Horizontal alignment can be -1 (Left), 0 (Center), or 1 (Right).
		/// Vertical alignment can be -1 (Top), 0 (Center), or 1 (Bottom).
		/// </summary>
		public void RenderMultipleLines (SpriteBatch spriteBatch, string text, Point position, int horzAlignment, int vertAlignment, Color color) {
			List<string> multiLine = this.SplitTextToLines(text);
			// Align.
			if (vertAlignment == 0) {
				// The shift covers only the gaps between lines, since each line also centers
				// itself vertically inside RenderSingleLine. With 3 lines and LineHeight 10 the
				// block moves up by 10.
				position.Y -= (this.LineHeight * (multiLine.Count - 1) / 2);
			} else if (vertAlignment > 0) {
				position.Y -= (this.LineHeight * (multiLine.Count - 1));
			}
			for (int i = 0; i < multiLine.Count; i++) {
				// Each line's text may still end in its newline character, which is ignored during
				// layout.
				RenderSingleLine(spriteBatch, multiLine[i], position + new Point(0, i * this.LineHeight), horzAlignment, vertAlignment, color);
			}
		}
		/// <summary>
		/// Render lines of text within a target space.
		/// Lines will be wrapped to the target's width.
		/// 
		/// Horizontal alignment can be -1 (Left), 0 (Center), or 1 (Right).
		/// Vertical alignment can be -1 (Top), 0 (Center), or 1 (Bottom).
		/// </summary>
		public void RenderTextWrapped (SpriteBatch spriteBatch, string text, Rectangle target, int horzAlignment, int vertAlignment, Color color) {
			List<string> newlines = this.SplitTextToLines(text);
			// Lines should be wrapped so they fit within the target's width.
			// Empty lines will be kept empty, just for the sake of tracking.
			List<string> wrappedLines = new List<string>();
			foreach (string line in newlines) {
				// Empty lines produce no wrapped lines at all here, so blank lines between
				// paragraphs do not take up vertical space.
				wrappedLines.AddRange(this.BreakTextToWrappedLines(line, target.Width));
			}
			// Get starting position.
			Point initialPosition = new Point(0, 0);
			if (horzAlignment < 0) {
				initialPosition.X = target.X;
			} else if (horzAlignment == 0) {
				initialPosition.X = target.X + (target.Width / 2);
			} else {
				initialPosition.X = target.Right;
			}
			if (vertAlignment < 0) {
				initialPosition.Y = target.Y;
			} else if (vertAlignment == 0) {
				// With target height 100 at Y 0, 3 lines and LineHeight 10, the first line is
				// anchored at 50 - 10 = 40, and RenderSingleLine then centers each line around its
				// anchor.
				initialPosition.Y = target.Y + (target.Height/2) - (this.LineHeight * (wrappedLines.Count - 1) / 2);
			} else {
				initialPosition.Y = target.Bottom - (this.LineHeight * (wrappedLines.Count - 1));
			}
			// Render.
			for (int i = 0; i < wrappedLines.Count; i++) {
				RenderSingleLine(spriteBatch, wrappedLines[i], new Point(initialPosition.X, initialPosition.Y + (i * this.LineHeight)), horzAlignment, vertAlignment, color);
			}
		}
		/// <summary>
		/// Given a text, insert newlines into it so the text fits within a width.
		/// </summary>
		public string MakeWrappedText (string text, int wrapWidth) {
			List<string> newlines = this.SplitTextToLines(text);
			// Wrap lines to wrapWidth.
			List<string> wrappedLines = new List<string>();
			foreach (string line in newlines) {
				wrappedLines.AddRange(this.BreakTextToWrappedLines(line, wrapWidth));
			}
			// Join lines together with line break.
			char lineBreak = '\n';
			FontCharInfo lineBreakInfo = this.GetCharacterInfo('\n');
			// When '\n' is not a Newline character in this font, the lowest-coded Newline
			// character is used instead; if there is none, '\n' is still used.
			if (lineBreakInfo == null || lineBreakInfo.SpecialBehavior != CharacterSpecialBehavior.Newline) {
				// We'll search for the first line break character defined instead.
				for (int i = 0; i < this._CharacterInfos.Length; i++) {
					FontCharInfo item = this._CharacterInfos[i];
					if (item != null && item.SpecialBehavior == CharacterSpecialBehavior.Newline) {
						lineBreak = (char)i;
						break;
					}
				}
			}
			return String.Join(lineBreak, wrappedLines);
		}
		
		/// <summary>
		/// Given a single-line text, break it into multiple lines, each of which fits within a maximum width.
		/// Consecutive whitespace characters will all go in one line break, no matter if they exceed the wrapWidth.
		/// Whitespace in between lines won't be rendered, because they'll typically be replaced by line breaks.
		/// </summary>
		private List<string> BreakTextToWrappedLines (string text, int wrapWidth) {
			List<string> broken = new List<string>();
			if (text.Length == 0) { return broken; }
			// Break text into tokens.
			List<FontWrapToken> tokens = this.BreakLineToTokens(text);
			// Go over tokens and break them into broken array.
			int i = 0;
			// Skip whitespace at the start of the line.
			while (i < tokens.Count && tokens[i].IsWhitespace) {
				i++;
			}
			while (i < tokens.Count) {
				// Try to fit as many tokens as possible.
				int lastTokenFit = i;
				// Each candidate line is measured from its start token, so the cost grows
				// quadratically with the number of tokens on a line.
				for (int j = i+1; j < tokens.Count; j++) {
					// Exclude whitespace tokens.
					if (!tokens[j].IsWhitespace) {
						// See if there's too many tokens to fit in this line.
						string textToBeFit = "";
						for (int k = i; k <= j; k++) {
							textToBeFit += tokens[k].Text;
						}
						if (this.GetSingleLineWidth(textToBeFit) > wrapWidth) {
							break;
						} else {
							lastTokenFit = j;
						}
					}
				}
				// Construct text for this line.
				string thisLine = "";
				for (int k = i; k <= lastTokenFit; k++) {
					thisLine += tokens[k].Text;
				}
				broken.Add(thisLine);
				// Update i to move past tokens we already used on the line.
				i = lastTokenFit + 1;
				// Skip whitespace.
				while (i < tokens.Count && tokens[i].IsWhitespace) {
					i++;
				}
			}
			return broken;
		}
		/// <summary>
		/// Given a single-line text, break it into tokens.
		/// </summary>
		private List<FontWrapToken> BreakLineToTokens (string text) {
			List<FontWrapToken> tokens = new List<FontWrapToken>();
			// Iterate over the characters in the text.
			string currentTokenText = "";
			bool currentTokenIsWhitespace = false;
			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				FontCharInfo info = this.GetCharacterInfoWithFallback(c);
				// Skip special characters.
				if (info == null || info.SpecialBehavior == CharacterSpecialBehavior.Newline || info.SpecialBehavior == CharacterSpecialBehavior.AltNewline) { continue; }
				// We split tokens at the first transition from normal to whitespace and vice versa.
				if (currentTokenIsWhitespace) {
					// The current token is whitespace.
					if (info.SpecialBehavior == CharacterSpecialBehavior.Whitespace) {
						// So if this is whitespace, we can't split the token here.
						currentTokenText += c;
					} else {
						// But if it's not, then this will be the start of a new token.
						// Start the new token.
						if (currentTokenText.Length > 0) {
							FontWrapToken broken = new FontWrapToken();
							broken.Text = currentTokenText;
							broken.IsWhitespace = true;
							// Whitespace is never kept as the first token, and a whitespace run at
							// the end of the text is never kept either, because of the check at
							// the end of the loop.
							if (tokens.Count > 0) {
								tokens.Add(broken);
							}
						}
						currentTokenIsWhitespace = false;
						currentTokenText = "" + c;
					}
				} else {
					// The current token is not whitespace.
					if (info.SpecialBehavior == CharacterSpecialBehavior.Whitespace) {
						// So if this is whitespace, this will be the start of a new whitespace token.
						// Start the new whitespace token.
						if (currentTokenText.Length > 0) {
							FontWrapToken broken = new FontWrapToken();
							broken.Text = currentTokenText;
							broken.IsWhitespace = false;
							tokens.Add(broken);
						}
						currentTokenIsWhitespace = true;
						currentTokenText = "" + c;
					} else {
						// But if it's not, then we should add it to the current token.
						currentTokenText += c;
					}
				}
				// If the information for this character defines that there should be a line cut here, we break that token here.
				if (info.SpecialBehavior == CharacterSpecialBehavior.AllowWrapAfter) {
					if (currentTokenText.Length > 0) {
						FontWrapToken broken = new FontWrapToken();
						broken.Text = currentTokenText;
						broken.IsWhitespace = false;
						tokens.Add(broken);
					}
					currentTokenText = "";
				}
			}
			if (currentTokenIsWhitespace == false) {
				// We're left with a final token that's been built up, so we should add it in to the list.
				if (currentTokenText.Length > 0) {
					FontWrapToken broken = new FontWrapToken();
					broken.Text = currentTokenText;
					broken.IsWhitespace = false;
					tokens.Add(broken);
				}
			}
			return tokens;
		}
		
		/// <summary>
		/// Given a text, split it into a list of lines.
		/// </summary>
		private List<string> SplitTextToLines (string text) {
			List<string> multiLine = new List<string>();
			int lastLineIndex = 0;
			for (int i = 0; i < text.Length; i++) {
				FontCharInfo info = this.GetCharacterInfo(text[i]);
				bool isLineBreak = false;
				// Line breaks are there to cause newlines.
				if (info != null) {
					if (info.SpecialBehavior == CharacterSpecialBehavior.Newline) {
						isLineBreak = true;
					}
					if (info.SpecialBehavior == CharacterSpecialBehavior.AltNewline) {
						// Attempt to pair it up with a next character.
						if (i == text.Length - 1) {
							isLineBreak = true;
						} else {
							FontCharInfo nextInfo = this.GetCharacterInfo(text[i + 1]);
							if (nextInfo == null || nextInfo.SpecialBehavior != CharacterSpecialBehavior.Newline) {
								isLineBreak = true;
							}
						}
					}
				}
				if (isLineBreak) {
					// The line keeps its break character or characters; layout later ignores them.
					multiLine.Add(text.Substring(lastLineIndex, i - lastLineIndex + 1));
					lastLineIndex = i + 1;
				}
			}
			// Last line should be kept empty so that empty lines still count, but the "cursor" doesn't move to the next line.
			if (lastLineIndex >= text.Length) {
				multiLine.Add("");
			} else {
				multiLine.Add(text.Substring(lastLineIndex));
			}
			return multiLine;
		}
		
		/// <summary>
		/// Render a single line of text into spriteBatch.
		/// Position specifies where the leftmost character's left edge is to be rendered. It is not where the text fill end up, due to how individual characters can have offsets that affect their exact positions.
		/// </summary>
		private void InternalRenderSingleLine (SpriteBatch spriteBatch, string text, Point position, Color color) {
			if (text.Length == 0) { return; }
			// Render entries.
			FontRenderEntry[] entries = this.MakeEntriesForSingleLine(text, position);
			foreach (FontRenderEntry entry in entries) {
				if (!entry.Ignore && !entry.Whitespace) {
					spriteBatch.Draw(this.FontTexture, entry.Destination, entry.Source, color);
				}
			}
		}
		/// <summary>
		/// Create FontRenderEntries to render a single-line text.
		/// </summary>
		private FontRenderEntry[] MakeEntriesForSingleLine (string text, Point position) {
			FontRenderEntry[] entries = new FontRenderEntry[text.Length];
			FontRenderEntry? previousEntry = null;
			for (int i = 0; i < text.Length; i++) {
				// Start by finding out where this character would be placed.
				// Take a look at the begin points of the character to see which ends up being rendered the furthest to the right.
				// Finally, the rightmost begin point will be the one chosen to position the character.
				int[] beginsForChar = new int[GameFont.CHECKPOINT_COUNT];
				if (previousEntry != null) {
					if (previousEntry.Value.Whitespace) {
						// If previous rendered character was whitespace, we leave the character kerned to the end of the space.
						for (int j = 0; j < GameFont.CHECKPOINT_COUNT; j++) {
							// After whitespace, every checkpoint starts at the end of the space,
							// so the next glyph's own start points cannot pull it back into the
							// gap.
							beginsForChar[j] = previousEntry.Value.Destination.Right;
						}
					} else {
						FontCharInfo previousInfo = this.GetCharacterInfo(previousEntry.Value.Character);
						for (int j = 0; j < GameFont.CHECKPOINT_COUNT; j++) {
							// We move the next rendered character to the right according to our begin and end checkpoints.
							beginsForChar[j] = previousEntry.Value.Destination.X + previousInfo.EndPoints[j] + this.Padding;
						}
					}
				} else {
					for (int j = 0; j < GameFont.CHECKPOINT_COUNT; j++) {
						beginsForChar[j] = position.X;
					}
				}
				// The leftmost position in which to render the character will depend on where it fits withing these begins and ends.
				int maxBeginForChar;
				FontCharInfo charInfo = this.GetCharacterInfoWithFallback(text[i]);
				if (charInfo == null || charInfo.SpecialBehavior == CharacterSpecialBehavior.Whitespace) {
					// Whitespace should not be influenced by checkpoints of the whitespace character itself, because it is typically unbounded.
					maxBeginForChar = beginsForChar.Max();
				} else {
					// The glyph is placed at the largest of begin minus start point over all rows,
					// so that no row overlaps.
					maxBeginForChar = int.MinValue;
					for (int j = 0; j < GameFont.CHECKPOINT_COUNT; j++) {
						maxBeginForChar = Math.Max(maxBeginForChar, beginsForChar[j] - charInfo.StartPoints[j]);
					}
				}
				// Create entry for this character.
				FontRenderEntry entry = this.MakeEntryForCharacter(text[i], new Point(maxBeginForChar, position.Y));
				entries[i] = entry;
				// Ignored entries do not move the previous entry, so a newline in the middle of a
				// line does not reset the spacing.
				if (!entry.Ignore) {
					previousEntry = entry;
				}
			}
			return entries;
		}
		/// <summary>
		/// Create a FontRenderEntry for a character, placing it in a position.
		/// </summary>
		private FontRenderEntry MakeEntryForCharacter (char c, Point position) {
			FontRenderEntry entry = new FontRenderEntry();
			entry.Character = c;
			FontCharInfo info = this.GetCharacterInfo(c);
			if (info == null) {
				// Do fallback routine if character has no information.
				c = this.FallbackCharacter;
				entry.Character = c;
				info = this.GetCharacterInfo(c);
			}
			if (info == null || info.SpecialBehavior == CharacterSpecialBehavior.Newline || info.SpecialBehavior == CharacterSpecialBehavior.AltNewline) {
				// No information even for the fallback, or the character doesn't need to be rendered.
				entry.Ignore = true;
				return entry;
			}
			// Set source and destination regions.
			entry.Source = info.TextureRegion;
			entry.Destination = new Rectangle(position.X, position.Y, info.TextureRegion.Width, info.TextureRegion.Height);
			
			if (info.SpecialBehavior == CharacterSpecialBehavior.Whitespace) {
				// Set up whitespace.
				entry.Whitespace = true;
				// Check if it's unbounded whitespace (which we'll do if it has negative size).
				if (info.TextureRegion.Width < 0) {
					entry.Destination.Width = this.Padding * Math.Abs(info.TextureRegion.Width);
				}
			}
			
			return entry;
		}
		
		
		private void SetDefaultCharInfos () {
			// Setup character info for a space.
			FontCharInfo whitespace = new FontCharInfo(CHECKPOINT_COUNT);
			whitespace.TextureRegion   = new Rectangle(0, 0, -3, 0);
			whitespace.SpecialBehavior = CharacterSpecialBehavior.Whitespace;
			this.SetCharacterInfo(' ', whitespace);
			// Setup character info for a tab.
			FontCharInfo tab           = new FontCharInfo(CHECKPOINT_COUNT);
			tab.TextureRegion          = new Rectangle(0, 0, -6, 0);
			tab.SpecialBehavior        = CharacterSpecialBehavior.Whitespace;
			this.SetCharacterInfo('\t', tab);
			// Setup character info for a standard newline.
			FontCharInfo newline       = new FontCharInfo(CHECKPOINT_COUNT);
			newline.SpecialBehavior    = CharacterSpecialBehavior.Newline;
			this.SetCharacterInfo('\n', newline);
			// Setup character info for a carriage return newline.
			FontCharInfo carriageReturn= new FontCharInfo(CHECKPOINT_COUNT);
			carriageReturn.SpecialBehavior = CharacterSpecialBehavior.AltNewline;
			this.SetCharacterInfo('\r', carriageReturn);
		}
		/// <summary>
		/// Expand the CharacterInfos array to at least the mentioned targetIndex.
		/// </summary>
		private void ExpandCharacterInfos (int targetIndex = -1) {
			if (targetIndex < 0) { targetIndex = this._CharacterInfos.Length; }
			// The array grows to at least 256 entries and then doubles until the index fits; a
			// char never exceeds 65535, so it stays at most 65536 entries long.
			int newLength = Math.Max(this._CharacterInfos.Length, 0x100);
			while (newLength <= targetIndex) {
				newLength *= 2;
			}
			FontCharInfo[] old = this._CharacterInfos;
			this._CharacterInfos = new FontCharInfo[newLength];
			old.CopyTo(this._CharacterInfos, 0);
		}
		/// <summary>
		/// Sets character information for the requested character.
		/// </summary>
		public void SetCharacterInfo (char c, FontCharInfo info) {
			int index = (int)c;
			if (this._CharacterInfos.Length <= index) {
				// Expand the array.
				this.ExpandCharacterInfos(index);
			}
			this._CharacterInfos[index] = info;
		}
		/// <summary>
		/// Returns character information for the requested character.
		/// </summary>
		public FontCharInfo GetCharacterInfo (char c) {
			int index = (int)c;
			// Codes past the end of the array count as undefined instead of throwing.
			if (this._CharacterInfos.Length <= index) {
				return null;
			}
			return this._CharacterInfos[index];
		}
		/// <summary>
		/// Returns information for the fallback character if this font is missing character information for the selected char.
		/// </summary>
		public FontCharInfo GetCharacterInfoWithFallback (char c) {
			FontCharInfo info = this.GetCharacterInfo(c);
			// This returns null only when both the character and the fallback are undefined.
			if (c != this.FallbackCharacter && info == null) {
				info = this.GetCharacterInfo(this.FallbackCharacter);
			}
			return info;
		}
		
		
		//
		// Constants
		//
		public const int CHECKPOINT_COUNT = 5;
		
		
		//
		// Fields
		//
		public readonly Texture2D FontTexture;
		public int InternalSize;
		public int LineHeight;
		public int Padding;
		public char FallbackCharacter = '?';
		
		private FontCharInfo[] _CharacterInfos = new FontCharInfo[0];
	}
}
