/*
 * Holds named banks of text entries and loads them from DataItem files. Each entry has
 * concatenated text, a sound name and positioned images. LoadAllTexts reads each .txt in the text
 * folder through DataItemReader, skipping names that start with the plaintext prefix. Each BANK
 * section becomes a Textbank, and image names are resolved through a function the caller supplies.
 * Bank names are lowercased on load and on lookup, so the indexer ignores case.
 */
using GalaxyReimagined.Files;
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;

namespace GalaxyReimagined.Textbanks;
internal class Textbank {
	public readonly List<TextbankEntry> Texts = [];
}

internal struct TextbankEntryImage {
	public Texture2D Image;
	public Point Position;

	public TextbankEntryImage(Texture2D image, Point position) {
		this.Image = image;
		this.Position = position;
	}
}

internal class TextbankEntry {
	public readonly List<TextbankEntryImage> Images = [];
	public string Text = "";
	public string Sound = "";
}

internal class TextbankManager {
	private const string IDENTIFIER_BANK = "BANK";
	private const string IDENTIFIER_BANK_NAME = "NAME";
	private const string IDENTIFIER_BANK_ENTRY = "ENTRY";
	private const string IDENTIFIER_ENTRY_TEXT = "TEXT";
	private const string IDENTIFIER_ENTRY_IMAGE = "IMAGE";
	private const string IDENTIFIER_ENTRY_SOUND = "SOUND";
	private const string IDENTIFIER_ENTRY_IMAGE_GRAPHIC = "GRAPHIC";
	private const string IDENTIFIER_ENTRY_IMAGE_POSITION = "POSITION";

	private readonly Dictionary<string, Textbank> _Textbanks = [];
	public Textbank this[string label] {
		get {
			label = label.ToLowerInvariant();
			// An unknown label creates and stores an empty bank. A later load of that name
			// replaces it with a new Textbank object, so a reference fetched earlier will not see
			// the loaded entries.
			if(!this._Textbanks.TryGetValue(label, out Textbank? value)) {
				value = new Textbank();
				this._Textbanks.Add(label, value);
			}
			return value;
		}
	}
	public void LoadAllTexts(Func<string, Texture2D> getImageFunc) {
		string[] files = Directory.GetFiles(PathConstants.TEXT_FOLDER, "*.txt");
		foreach(string file in files) {
			if(Path.GetFileName(file).StartsWith(PathConstants.PLAINTEXT_FILE_PREFIX, StringComparison.InvariantCultureIgnoreCase)) {
				continue;
			}
			this.LoadFile(file, getImageFunc);
		}
	}

	public void LoadFile(string filename, Func<string, Texture2D> getImageFunc) {
		DataItem item = DataItemReader.LoadFromFile(filename);
		this.LoadDataItem(item, getImageFunc);
	}

	public void LoadStream(Stream stream, Func<string, Texture2D> getImageFunc) {
		DataItem item = DataItemReader.LoadFromStream(stream);
		this.LoadDataItem(item, getImageFunc);
	}

	public void LoadDataItem(DataItem item, Func<string, Texture2D> getImageFunc) {
		foreach(DataItem bankItem in item.GetChildren(IDENTIFIER_BANK)) {
			string name = bankItem.GetChildValue(IDENTIFIER_BANK_NAME, "").ToLowerInvariant();
			// Loading a bank that already exists discards its old entries instead of merging with
			// them.
			if(this._Textbanks.ContainsKey(name)) {
				this._Textbanks.Remove(name);
			}
			Textbank bank = new();
			this._Textbanks.Add(name, bank);
			foreach(DataItem entryItem in bankItem.GetChildren(IDENTIFIER_BANK_ENTRY)) {
				TextbankEntry entry = new();
				string textString = "";
				// Several TEXT children are joined with no separator, so any spacing or line
				// breaks must already be in the values.
				foreach(DataItem textItem in entryItem.GetChildren(IDENTIFIER_ENTRY_TEXT)) {
					textString += textItem.Value;
				}
				entry.Text = textString;
				entry.Sound = entryItem.GetChildValue(IDENTIFIER_ENTRY_SOUND, "");
				foreach(DataItem imageItem in entryItem.GetChildren(IDENTIFIER_ENTRY_IMAGE)) {
					// getImageFunc is called once for each IMAGE child, with its GRAPHIC value or
					// "" when GRAPHIC is absent.
					entry.Images.Add(new TextbankEntryImage(getImageFunc(imageItem.GetChildValue(IDENTIFIER_ENTRY_IMAGE_GRAPHIC, "")), imageItem.GetChildValuePoint(IDENTIFIER_ENTRY_IMAGE_POSITION, null)));
				}
				bank.Texts.Add(entry);
			}
		}
	}
}
