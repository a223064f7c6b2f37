using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalaxyReimagined.Audio;
using GalaxyReimagined.Files;
using GalaxyReimagined.Fonts;
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Sprites;
using GalaxyReimagined.Textbanks;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.UserData;
using System;
using System.Collections.Generic;
using System.IO;
namespace GalaxyReimagined.Views; 

/// Provides a simple environment for managing the various views and the transitions between them. Can be used to push a
/// view onto the current view stack or pop the topmost (current) view from it. This is the main interface between
/// individual views (like gameplay, level select, etc.).
class ViewManager {
	public bool Terminate;

	public readonly AudioManager AudioManager = new();
	public readonly GraphicsDevice GraphicsDevice;
	public readonly InputManager InputManager = new();
	public readonly MappedInput MappedInput;
	public readonly SpriteBatch SpriteBatch;
	public readonly Tileset Tileset;
	public readonly SpriteManager SpriteManager;
	public readonly Graphics Graphics;
	public readonly GameFont SmallFont;
	public readonly GameFont MediumFont;
	public readonly GameFont LargeFont;
	public readonly TextbankManager TextbankManager;
	public readonly LevelTitles LevelTitles;
	public readonly LevelDifficulties LevelDifficulties;

	public Rectangle WindowBounds; // Last known window bounds
	public Point NewDesiredWindowSize;
	public ScreenSmoothing ScreenSmoothing;
	public CanvasScalingType CanvasScaling;

	private readonly List<BaseView> _ViewStack = [];
	public readonly SaveData SaveData = new();

	public ViewManager(GraphicsDevice graphicsDevice) {
		GraphicsDevice = graphicsDevice;
		SpriteBatch = new(graphicsDevice);
		MappedInput = new(InputManager);
		Graphics = new(graphicsDevice);
		SmallFont = FontFile.LoadAllFontFiles(GraphicsDevice, PathConstants.SMALL_FONT_FILE);
		MediumFont = FontFile.LoadAllFontFiles(GraphicsDevice, PathConstants.MEDIUM_FONT_FILE);
		LargeFont = FontFile.LoadAllFontFiles(GraphicsDevice, PathConstants.LARGE_FONT_FILE);
		Tileset = LoadTileset();
		SpriteManager = new(GraphicsDevice);
		// Settings are loaded after the tileset and sprites but before texts and save data, so
		// SaveData and MappedInput hold the configured values from here on.
		LoadSettings();
		TextbankManager = new();
		TextbankManager.LoadAllTexts(Graphics.GetTextureByIdentifier);
		SaveData.LoadIdealSaveData(Tileset, false);

		LevelTitles = new(Tileset);
		LevelDifficulties = new(Tileset);
		// Calls each level's title and difficulty lookup once up front, for every level in the
		// ideal save data.
		foreach (var levelIndex in SaveData.IdealSaveData.Keys) {
			LevelTitles.LoadLevelTitle(levelIndex);
			LevelDifficulties.LoadLevelDifficulty(levelIndex);
		}
	}

	/// Adds a view to the current view stack. Must be called from within a view's Update().
	public void AddViewToStack(BaseView view, bool behindCurrent = false) {
		// With an empty stack there is no current view to go behind, so the view is simply added.
		if (behindCurrent && _ViewStack.Count > 0)
			_ViewStack.Insert(_ViewStack.Count - 1, view);
		else
			_ViewStack.Add(view);
	}
	public void UpdateCurrentView(Rectangle windowBounds) {
		// Only pushes new bounds to views when they change, so views can rely on WindowBounds
		// being current before their Update runs.
		if (windowBounds != WindowBounds) {
			foreach (var view in _ViewStack)
				view.WindowBounds = windowBounds;
			WindowBounds = windowBounds;
		}

		// The index is recomputed after each Update because a view may add views to the stack or
		// be removed during it; using IndexOf keeps iteration on the views below the one just
		// updated.
		for (int i = _ViewStack.Count - 1; i >= 0;) {
			BaseView view = _ViewStack[i];
			// Finished views are removed here, from the top down, so a finished view is never
			// updated again; the next view below is then considered in the same pass.
			if (view.Finished) {
				_ViewStack.RemoveAt(i);
				i--;
			}
			else {
				view.Update();
				if (view.BlockParentUpdate)
					break;
				// Continues with the view directly beneath; if a view was inserted behind it
				// during Update, that new view is updated next in the same frame.
				i = _ViewStack.IndexOf(view)-1;
			}
		}
	}
	public void RenderCurrentView() {
		// Renders from the topmost view downward and stops at the first view that blocks its
		// parent, so views below an opaque view are skipped.
		for (int i = _ViewStack.Count - 1; i >= 0; i--) {
			_ViewStack[i].Render();
			if (_ViewStack[i].BlockParentRender)
				break;
		}
	}

	/// Loads save data from the file with the save slot of the current file.
	public void LoadSaveData() {
		SaveData.LoadFromFile(PathConstants.GetSaveFilePath(SaveData.SaveSlot));
	}
	/// Saves the current save data into a file with the save slot of the current file.
	/// If the current file is -1, nothing will happen (no save data has been loaded yet).
	public void SaveSaveData() {
		// A negative slot means no save file has been chosen yet, so nothing is written.
		if (SaveData.SaveSlot >= 0)
			SaveData.SaveToFile(PathConstants.GetSaveFilePath(SaveData.SaveSlot));
	}

	/// Loads the settings from its file. If the file does not exist, defaults are used.
	public void LoadSettings() {
		if (File.Exists(PathConstants.GetConfigFilePath())) {
			DataItem file = DataItemReader.LoadFromFile(PathConstants.GetConfigFilePath());
			SettingsData.LoadControlMappings(file, MappedInput);
			SettingsData.LoadAudioSettings(file, AudioManager);
			SettingsData.LoadMiscSettings(file, SaveData);

			DataItem gfx = file.GetOrAddChild("GRAPHICS");
			CanvasScaling = gfx.GetChildValueEnum("CANVAS_SCALING", CanvasScalingType.IntegerProportional);
			this.ScreenSmoothing = gfx.GetChildValueEnum("FILTER", ScreenSmoothing.None);
		}
		else
			ControlConfigHelpers.SetDefaultAllControls(MappedInput);
	}
	/// Stores all settings in the config file.
	public void SaveSettings() {
		DataItem file = new();
		SettingsData.SaveControlMappings(file, MappedInput);
		SettingsData.SaveAudioSettings(file, AudioManager);
		SettingsData.SaveMiscSettings(file, SaveData);

		DataItem gfx = file.GetOrAddChild("GRAPHICS");
		(int displayCurrentWidth, int displayCurrentHeight) = (GraphicsDevice.Adapter.CurrentDisplayMode.Width, GraphicsDevice.Adapter.CurrentDisplayMode.Height);
		// The window size is stored only when it differs from the current display mode, so a
		// window matching the display resolution leaves WINDOW_SIZE unwritten.
		if (NewDesiredWindowSize.X != displayCurrentWidth || NewDesiredWindowSize.Y != displayCurrentHeight)
			gfx.SetChildValuePoint("WINDOW_SIZE", NewDesiredWindowSize);
		gfx.SetChildValueEnum("CANVAS_SCALING", CanvasScaling);
		gfx.SetChildValueEnum("FILTER", ScreenSmoothing);

		DataItemWriter.SaveToFile(PathConstants.GetConfigFilePath(), file);
	}

	/// Loads the tileset from its text file. The path to the texture is written in the text file.
	/// This also creates a render target which contains all the tiles for faster drawing.
	/// Moreover, the front part of all tiles are cached into a texture which makes loading times longer, but then everything is drawn faster.
	private Tileset LoadTileset() {
		// The texture shares the tileset text file's name, with the extension swapped to .png.
		Texture2D texture = Texture2D.FromFile(GraphicsDevice, Path.ChangeExtension(PathConstants.TILESET_FILE, ".png"));
		Tileset tileset = new(texture, new RenderTarget2D(GraphicsDevice, texture.Width, texture.Height));
		TilesetFile.LoadTilesetFromFile(PathConstants.TILESET_FILE, tileset);
		// Runs after the tile definitions are read, since the front tiles are built from them.
		tileset.GenerateFrontTiles();
		return tileset;
	}
}
