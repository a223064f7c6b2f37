/*
 * Provides an in-game editor for the per-tile properties of the loaded tileset. The constructor
 * lays the whole tile sheet out as a tilemap. Each update frame, number keys pick an edit mode,
 * mapped direction input scrolls, mouse clicks change the info of the tile under the cursor, and
 * Control shortcuts save, cleanse, export or recolour. Every edit reads the tile's info from
 * Tileset, changes it and writes it back, so Tileset holds all edited state until Save writes it
 * to the tileset file. Rendering draws the tiles, then a per-tile label or overlay chosen by the
 * current mode, then a bottom text bar where the message from SetDisplayText stays for
 * DISPLAY_TEXT_TIME frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaxyReimagined.Fonts;
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GalaxyReimagined.Debugging;

class TileEditView : BaseView
{
    // ---- Edit Modes ----
    private enum EditMode
    {
        /// <summary>
        /// Values start at 0 so CheckModeChange can map number key 1 to Solidity, 2 to Shape and so
        /// on up to 8 for EraseProperties, by casting the key offset.
        /// </summary>
        Solidity = 0,
        Shape,
        Special,
        Foreground,
        AnimationTime,
        AnimationTile,
        SwitchTile,
        EraseProperties
    }
    
    /// <summary>
    /// Defaults to Solidity (0) until a number key is pressed; it decides both how clicks edit a
    /// tile and what DoPreEntityRender draws over each tile.
    /// </summary>
    private EditMode _EditMode;



    // ---- View Layout ----
    private Rectangle NonTextRegion => new Rectangle(0, 0, CanvasSize.X,
        CanvasSize.Y - _MediumFont.LineHeight - 2 * DISPLAY_TEXT_PADDING);
        
    /// <summary>
    /// Bottom strip one medium-font line tall plus DISPLAY_TEXT_PADDING above and below, e.g. an
    /// 8-pixel line height gives a 12-pixel strip; NonTextRegion is the rest of the canvas, and
    /// only clicks inside it edit tiles.
    /// </summary>
    private Rectangle TextRegion => new Rectangle(0, CanvasSize.Y - _MediumFont.LineHeight - 2 * DISPLAY_TEXT_PADDING,
        CanvasSize.X, _MediumFont.LineHeight + 2 * DISPLAY_TEXT_PADDING);

    private const int DISPLAY_TEXT_TIME = 240; // frames for the notification to show
    private const int DISPLAY_TEXT_PADDING = 2;
    private readonly GameFont _MediumFont;
    private readonly GameFont _SmallFont;

    /// <summary>
    /// Notification text and the frames left to show it; DoPreEntityUpdate counts the timer down by
    /// one per frame, and rendering shows the text only while the timer is above zero.
    /// </summary>
    private string _DisplayText = "";
    private int _DisplayTextTime;
    /// <summary>
    /// Toggled between LightMagenta and DarkBlue by Control+B and used to clear the screen each
    /// frame.
    /// </summary>
    private Color _BackgroundColor = Palette.LightMagenta;


    // ---- Actual stuff being edited ----
    private readonly Tilemap _Tilemap;
    /// <summary>
    /// Tile picked as link target in the AnimationTile and SwitchTile modes; -1 means none, and it
    /// is reset whenever the Hook input is released, so a selection lasts only while Hook stays
    /// held.
    /// </summary>
    private int _HoldTile = -1;



    // ---- Constructor ----
    public TileEditView(ViewManager viewManager) : base(viewManager)
    {
        _MediumFont = FontFile.LoadAllFontFiles(GraphicsDevice, PathConstants.MEDIUM_FONT_FILE);
        _SmallFont = FontFile.LoadAllFontFiles(GraphicsDevice, PathConstants.SMALL_FONT_FILE);

        _Tilemap = new Tilemap(Tileset);
        // One map cell per tile in the sheet: the width is the tiles per row and the height is the
        // sheet's pixel height divided by the tile size, e.g. a 256-pixel-tall sheet of 16-pixel
        // tiles gives 16 rows.
        _Tilemap.SetSize(Tileset.TilesPerRow, Tileset.Tiles.Height / Tileset.TileSize, true);

        // Numbers cells row by row so each cell shows the tile at the same place in the sheet;
        // cell (x, y) gets y * Width + x, e.g. (2, 1) in a 16-wide map holds tile 18. Click and
        // render code rely on this to treat a cell's index as the tile being edited.
        int index = 0;
        for (int y = 0; y < _Tilemap.Height; ++y)
        {
            for (int x = 0; x < _Tilemap.Width; ++x)
            {
                _Tilemap.TileIndices[x, y] = index;
                ++index;
            }
        }
    }

    private void PlayRandomMusic()
    {
        // Picks one .ogg file from the music folder with equal chance and hands its path to the
        // music player; Backspace triggers this in DoPreEntityUpdate.
        string[] files = Directory.GetFiles(PathConstants.MUSIC_FOLDER, "*.ogg");
        string random = files[new Random().Next(files.Length)];
        AudioManager.Music.PlayMusic(random);
    }


    // ---- Update ----
    protected override void DoInitialize()
    {
        ScrollEntity.Suspended = true; // we need manual scrolling to see all info
    }

    protected override void DoPreEntityUpdate()
    {
        base.DoPreEntityUpdate();

        // Mode change runs before click handling, so a number key and a click in the same frame
        // edit in the newly chosen mode.
        CheckModeChange();
        CheckScroll();
        HandleClicks();

        CheckQuickFunctions();
        if (InputManager.Keyboard.GetKeyStatus(Keys.Back) == ButtonStatus.Pressed)
        {
            PlayRandomMusic();
        }

        // Counts the notification down once per frame; 240 frames pass before it disappears unless
        // SetDisplayText restarts the count.
        if (_DisplayTextTime > 0)
        {
            --_DisplayTextTime;
        }
    }

    private void CheckQuickFunctions()
    {
        // Shortcuts act only while either Control key is held; each one acts when its letter key's
        // status is Pressed.
        if (InputManager.Keyboard.IsKeyDown(Keys.LeftControl) || InputManager.Keyboard.IsKeyDown(Keys.RightControl))
        {
            if (InputManager.Keyboard.GetKeyStatus(Keys.S) == ButtonStatus.Pressed)
            {
                Save();
            }

            if (InputManager.Keyboard.GetKeyStatus(Keys.C) == ButtonStatus.Pressed)
            {
                Cleanse();
            }

            if (InputManager.Keyboard.GetKeyStatus(Keys.Z) == ButtonStatus.Pressed)
            {
                // Writes the sheet with the solidity overlay drawn on matching tiles to
                // tileset.png; no include filter is passed, so every tile is drawn.
                TileExport.ExportTileset("tileset.png", GraphicsDevice, Tileset, Graphics.SolidityOverlays);
                SetDisplayText("Exported editor-friendly tileset");
            }

            if (InputManager.Keyboard.GetKeyStatus(Keys.B) == ButtonStatus.Pressed)
            {
                if (_BackgroundColor == Palette.LightMagenta)
                {
                    _BackgroundColor = Palette.DarkBlue;
                }
                else
                {
                    _BackgroundColor = Palette.LightMagenta;
                }
            }
        }
    }

    // Sets the properties of all no-image tiles to empty
    private void Cleanse()
    {
        // Reads the sheet's pixels once so each tile can be scanned for any pixel with nonzero
        // alpha.
        Color[,] image = Utils.Texture2DToArray(Tileset.Tiles);
        
        bool[] blank = new bool[Tileset.TileCount];
        for (int i = 0; i < Tileset.TileCount; ++i)
        {
            // Pixel origin of tile i: x wraps the flat offset i * TileSize within the sheet width,
            // and y counts full rows; e.g. 16-pixel tiles in a 256-pixel-wide sheet put tile 17 at
            // (272 % 256, 272 / 256 * 16) = (16, 16).
            Rectangle tileRect = new Rectangle(
                i * Tileset.TileSize % Tileset.Tiles.Width, i * Tileset.TileSize / Tileset.Tiles.Width * Tileset.TileSize,
                Tileset.TileSize, Tileset.TileSize);

            // A tile counts as blank until a visible pixel is found; the outer check and the inner
            // break stop the scan at the first one.
            blank[i] = true;
            for (int y = tileRect.Top; y < tileRect.Bottom; ++y)
            {
                if (!blank[i]) break;
                for (int x = tileRect.Left; x < tileRect.Right; ++x)
                {
                    if (image[x, y].A > 0)
                    {
                        blank[i] = false;
                        break;
                    }
                }
            }
        }

        // Exception: Animation tiles
        for (int i = 0; i < Tileset.TileCount; ++i)
        {
            // A blank tile keeps its info if any tile reached through its animation chain or its
            // switch chain is not blank; only blank tiles whose chains are blank throughout get
            // their info cleared.
            bool found = true;

            if (!blank[i])
            {
                found = false;
                continue;
            }

            int otherTile = i;
            List<int> checkAnim = new List<int>();
            KeenTileInfo otherInfo = Tileset.GetTileInfo(otherTile);
            // Follows AnimationNextTile while the current tile animates and links somewhere,
            // stopping at a tile already visited so a looping chain ends; e.g. for blank 10 -> 11
            // -> 10 it checks 10 and 11, and if 11 has pixels, 10 keeps its info.
            while (otherInfo.AnimationTime > 0 && otherInfo.AnimationNextTile != 0 && !checkAnim.Contains(otherTile))
            {
                if (!blank[otherTile])
                {
                    found = false;
                    break;
                }

                checkAnim.Add(otherTile);
                otherTile = otherInfo.AnimationNextTile;
                otherInfo = Tileset.GetTileInfo(otherTile);
            }

            if (found) // try switch
            {
                otherTile = i;
                checkAnim.Clear();
                otherInfo = Tileset.GetTileInfo(otherTile);
                // Same walk over SwitchNextTile, but without the AnimationTime condition; it runs
                // only when the animation chain found nothing visible.
                while (otherInfo.SwitchNextTile != 0 && !checkAnim.Contains(otherTile))
                {
                    if (!blank[otherTile])
                    {
                        found = false;
                        break;
                    }

                    checkAnim.Add(otherTile);
                    otherTile = otherInfo.SwitchNextTile;
                    otherInfo = Tileset.GetTileInfo(otherTile);
                }
            }

            if (found)
            {
                // The cleared info stays in memory until Control+S saves it.
                Tileset.SetTileInfo(i, null);
            }
        }

        SetDisplayText("Blank tiles info erased");
    }

    private void Save()
    {
        // Writes all tile info held by Tileset to the tileset file; until then, edits live only in
        // memory.
        TilesetFile.SaveTilesetToFile(PathConstants.TILESET_FILE, Tileset);
        SetDisplayText("Tile info saved");
    }

    private void HandleClicks()
    {
        // Releasing Hook drops any selected target, so the link edits below need Hook held from
        // the selecting click through the linking click.
        if (!MappedInput.IsDown(KeyFunctions.Hook))
        {
            _HoldTile = -1;
        }

        // Only the map area above the text bar accepts clicks; when several buttons register in
        // one frame, most modes below let left win over middle and middle over right.
        if (NonTextRegion.Contains(InputManager.Mouse.CanvasMousePosition))
        {
            bool hasLeftClick = InputManager.Mouse.GetButtonStatus(MouseButton.Left) == ButtonStatus.Pressed;
            bool hasRightClick = InputManager.Mouse.GetButtonStatus(MouseButton.Right) == ButtonStatus.Pressed;
            bool hasMiddleClick = InputManager.Mouse.GetButtonStatus(MouseButton.Middle) == ButtonStatus.Pressed;

            if (hasLeftClick || hasRightClick || hasMiddleClick)
            {
                // Tile under the cursor; because cells were numbered in sheet order, this is also
                // the tile's index in Tileset.
                int editTile = _Tilemap.GetTileIndexAtPixel(InputManager.Mouse.MousePosition.X, InputManager.Mouse.MousePosition.Y);
                KeenTileInfo tileInfo = Tileset.GetTileInfo(editTile);

                // Step for numeric edits: 1, doubled for each of Jump, Pogo and Shoot held, giving
                // 1, 2, 4 or 8; e.g. Jump plus Shoot gives 4.
                int valueStep = 1;
                if (MappedInput.IsDown(KeyFunctions.Jump)) valueStep *= 2;
                if (MappedInput.IsDown(KeyFunctions.Pogo)) valueStep *= 2;
                if (MappedInput.IsDown(KeyFunctions.Shoot)) valueStep *= 2;

                switch (_EditMode)
                {
                    // Left and right clicks call GetNextEnumValue and GetPreviousEnumValue on the
                    // solidity; a middle click resets it to NonSolid.
                    case EditMode.Solidity:
                        if (hasLeftClick)
                        {
                            tileInfo.Solidity = tileInfo.Solidity.GetNextEnumValue();
                        }
                        else if (hasMiddleClick)
                        {
                            tileInfo.Solidity = TileSolidity.NonSolid;
                        }
                        else
                        {
                            tileInfo.Solidity = tileInfo.Solidity.GetPreviousEnumValue();
                        }
                        SetDisplayText($"Solidity: {tileInfo.Solidity}");
                        break;

                    case EditMode.Shape:
                        // On a non-solid tile, a left or right click first makes it Solid with
                        // Normal shape instead of cycling the shape; a middle click only resets
                        // the shape and leaves solidity as it is.
                        if (!hasMiddleClick && tileInfo.Solidity == TileSolidity.NonSolid)
                        {
                            tileInfo.SolidityShape = TileShape.Normal;
                            tileInfo.Solidity = TileSolidity.Solid;
                        }
                        else if (hasLeftClick)
                        {
                            tileInfo.SolidityShape = tileInfo.SolidityShape.GetNextEnumValue();
                        }
                        else if (hasMiddleClick)
                        {
                            tileInfo.SolidityShape = TileShape.Normal;
                        }
                        else
                        {
                            tileInfo.SolidityShape = tileInfo.SolidityShape.GetPreviousEnumValue();
                        }
                        SetDisplayText($"Shape: {tileInfo.SolidityShape}");
                        break;

                    case EditMode.Special:
                        if (hasLeftClick)
                        {
                            tileInfo.Special = tileInfo.Special.GetNextEnumValue();
                        }
                        else if (hasMiddleClick)
                        {
                            tileInfo.Special = TileSpecial.None;
                        }
                        else
                        {
                            tileInfo.Special = tileInfo.Special.GetPreviousEnumValue();
                        }
                        SetDisplayText($"Special: {tileInfo.Special}");
                        break;

                    case EditMode.Foreground:
                        if (hasLeftClick)
                        {
                            tileInfo.ForegroundShape = tileInfo.ForegroundShape.GetNextEnumValue();
                        }
                        else if (hasMiddleClick)
                        {
                            tileInfo.ForegroundShape = TileForeground.None;
                        }
                        else
                        {
                            tileInfo.ForegroundShape = tileInfo.ForegroundShape.GetPreviousEnumValue();
                        }
                        SetDisplayText($"Foreground shape: {tileInfo.ForegroundShape}");
                        break;

                    case EditMode.AnimationTime:
                        if (hasLeftClick)
                        {
                            // A left click adds the step with no upper bound; a right click
                            // subtracts it but stops at 0, which shows as no animation.
                            tileInfo.AnimationTime += valueStep;
                        }
                        else if (hasMiddleClick)
                        {
                            tileInfo.AnimationTime = 0;
                        }
                        else
                        {
                            tileInfo.AnimationTime = Math.Max(tileInfo.AnimationTime - valueStep, 0);
                        }

                        if (tileInfo.AnimationTime == 0)
                        {
                            SetDisplayText("Anim delay: No animation");
                        }
                        else
                        {
                            SetDisplayText($"Anim delay: {tileInfo.AnimationTime} frames");
                        }
                        break;

                    case EditMode.AnimationTile:
                        // With Hook held, a right click selects a target, and a left or middle
                        // click links the clicked tile to it; without Hook, clicks shift the link
                        // by valueStep.
                        if (MappedInput.IsDown(KeyFunctions.Hook))
                        {
                            // Special edit: CTRL + click tile sets edited tile's next animation tile to target
                            if (hasLeftClick || hasMiddleClick)
                            {
                                // The target must be above 0: -1 means nothing is selected, and
                                // tile 0 cannot be a target because a link of 0 shows as None.
                                if (_HoldTile > 0)
                                {
                                    if (hasLeftClick) // Absolute
                                    {
                                        tileInfo.AnimationNextTile = _HoldTile;
                                    }
                                    else // Relative
                                    {
                                        // A middle click copies the target's offset: if target 40
                                        // links to 42 (+2), clicking tile 100 sets its link to
                                        // 102.
                                        KeenTileInfo targetInfo = Tileset.GetTileInfo(_HoldTile);
                                        tileInfo.AnimationNextTile = editTile + (targetInfo.AnimationNextTile - _HoldTile);
                                    }
                                    // Keeps the link within 1..TileCount - 1, the last tile that
                                    // exists.
                                    tileInfo.AnimationNextTile = Math.Clamp(tileInfo.AnimationNextTile, 1, Tileset.TileCount - 1);
                                    // A link to the tile itself is stored as 0, meaning no link.
                                    if (tileInfo.AnimationNextTile == editTile)
                                    {
                                        tileInfo.AnimationNextTile = 0;
                                    }

                                    // Shows the link as a signed offset from the edited tile, e.g.
                                    // "+2" or "-16"; an offset of 0 cannot reach here, because a
                                    // self link became 0 and shows "None".
                                    string text = (tileInfo.AnimationNextTile - editTile).ToString();
                                    if (tileInfo.AnimationNextTile == 0)
                                    {
                                        text = "None";
                                    }
                                    else if (text[0] != '-')
                                    {
                                        text = "+" + text;
                                    }
                                    SetDisplayText($"Anim next tile: {text}");
                                }
                                else
                                {
                                    SetDisplayText("Right click to select tile first");
                                }
                            }
                            else // Select tile
                            {
                                // Right click, the only button left in this branch, remembers the
                                // clicked tile as the target; that tile's info is written back
                                // unchanged below.
                                _HoldTile = editTile;
                                SetDisplayText($"Selected target tile: {editTile}");
                            }
                        }
                        else // Normal edit: tile will advance
                        {
                            // An unlinked tile starts from its own index so the step is relative
                            // to itself: tile 50 with no link becomes 51 (+1) on a left click, or
                            // 49 (-1) on a right click.
                            if (tileInfo.AnimationNextTile == 0)
                            {
                                tileInfo.AnimationNextTile = editTile;
                            }

                            if (hasLeftClick)
                            {
                                tileInfo.AnimationNextTile += valueStep;
                            }
                            else if (hasMiddleClick)
                            {
                                // Setting the link to the tile itself lets the check below turn it
                                // into 0, clearing it.
                                tileInfo.AnimationNextTile = editTile;
                            }
                            else // Right click
                            {
                                tileInfo.AnimationNextTile -= valueStep;
                            }
                            // Limits the link to tiles 1 through TileCount - 1; e.g. stepping past
                            // the last tile leaves the link on TileCount - 1.
                            tileInfo.AnimationNextTile = Math.Clamp(tileInfo.AnimationNextTile, 1, Tileset.TileCount - 1);

                            if (tileInfo.AnimationNextTile == editTile)
                            {
                                tileInfo.AnimationNextTile = 0;
                            }

                            string text = (tileInfo.AnimationNextTile - editTile).ToString();
                            if (tileInfo.AnimationNextTile == 0)
                            {
                                text = "None";
                            }
                            else if (text[0] != '-')
                            {
                                text = "+" + text;
                            }
                            SetDisplayText($"Anim next tile: {text}");
                        }
                        break;

                    case EditMode.SwitchTile:
                        // Same rules as AnimationTile, applied to SwitchNextTile; the held target
                        // is shared between both modes.
                        if (MappedInput.IsDown(KeyFunctions.Hook))
                        {
                            // Special edit: CTRL + click tile sets edited tile's next switch tile to target
                            if (hasLeftClick || hasMiddleClick)
                            {
                                if (_HoldTile > 0)
                                {
                                    if (hasLeftClick) // Absolute
                                    {
                                        tileInfo.SwitchNextTile = _HoldTile;
                                    }
                                    else // Relative
                                    {
                                        KeenTileInfo targetInfo = Tileset.GetTileInfo(_HoldTile);
                                        // Relative copy: the edited tile gets the same offset as
                                        // the target's switch link.
                                        tileInfo.SwitchNextTile = editTile + (targetInfo.SwitchNextTile - _HoldTile);
                                    }
                                    tileInfo.SwitchNextTile = Math.Clamp(tileInfo.SwitchNextTile, 1, Tileset.TileCount - 1);
                                    if (tileInfo.SwitchNextTile == editTile)
                                    {
                                        tileInfo.SwitchNextTile = 0;
                                    }

                                    string text = (tileInfo.SwitchNextTile - editTile).ToString();
                                    if (tileInfo.SwitchNextTile == 0)
                                    {
                                        text = "None";
                                    }
                                    else if (text[0] != '-')
                                    {
                                        text = "+" + text;
                                    }
                                    SetDisplayText($"Switch next tile: {text}");
                                }
                                else
                                {
                                    SetDisplayText("Right click to select tile first");
                                }
                            }
                            else // Select tile
                            {
                                _HoldTile = editTile;
                                SetDisplayText($"Selected target tile: {editTile}");
                            }
                        }
                        else
                        {
                            // As in AnimationTile, an unlinked tile steps from its own index, and
                            // a middle click or a self link clears the link.
                            if (tileInfo.SwitchNextTile == 0)
                            {
                                tileInfo.SwitchNextTile = editTile;
                            }

                            if (hasLeftClick)
                            {
                                tileInfo.SwitchNextTile += valueStep;
                            }
                            else if (hasMiddleClick)
                            {
                                tileInfo.SwitchNextTile = editTile;
                            }
                            else // Right click
                            {
                                tileInfo.SwitchNextTile -= valueStep;
                            }
                            tileInfo.SwitchNextTile = Math.Clamp(tileInfo.SwitchNextTile, 1, Tileset.TileCount - 1);

                            if (tileInfo.SwitchNextTile == editTile)
                            {
                                tileInfo.SwitchNextTile = 0;
                            }

                            string text = (tileInfo.SwitchNextTile - editTile).ToString();
                            if (tileInfo.SwitchNextTile == 0)
                            {
                                text = "None";
                            }
                            else if (text[0] != '-')
                            {
                                text = "+" + text;
                            }
                            SetDisplayText($"Switch next tile: {text}");
                        }
                        break;

                    case EditMode.EraseProperties:
                        // Null removes the tile's info entirely instead of editing single fields.
                        Tileset.SetTileInfo(editTile, null);
                        SetDisplayText("Tile properties erased");
                        break;
                }

                // Every other mode's changes are made on tileInfo and stored here; doing this
                // after an erase would put back the info read before it.
                if (_EditMode != EditMode.EraseProperties)
                {
                    Tileset.SetTileInfo(editTile, tileInfo);
                }
            }
        }
    }

    private void CheckModeChange()
    {
        // Keys D1 to D9 give offsets 0 to 8, which are cast to EditMode; offset 8 (key 9) is not a
        // defined mode and is skipped, so eight keys choose modes, and the first pressed key wins.
        for (int i = 0; i <= 8; ++i)
        {
            Keys key = Keys.D1 + i;
            if (InputManager.Keyboard.GetKeyStatus(key) == ButtonStatus.Pressed)
            {
                EditMode mode = (EditMode)i;
                if (!Utils.GetEnumValues<EditMode>().Contains(mode))
                {
                    continue;
                }

                _EditMode = mode;
                SetDisplayText($"Edit mode: {mode}");
                break;
            }
        }
    }

    private void CheckScroll()
    {
        // Scroll speed in pixels per frame: 3, doubled for each of Jump, Pogo and Shoot held, up
        // to 24.
        int scrollStep = 3;
        if (MappedInput.IsDown(KeyFunctions.Jump)) scrollStep *= 2;
        if (MappedInput.IsDown(KeyFunctions.Pogo)) scrollStep *= 2;
        if (MappedInput.IsDown(KeyFunctions.Shoot)) scrollStep *= 2;
        
        if (MappedInput.IsDown(KeyFunctions.Left))
        {
            ViewCenter.X -= scrollStep;
        }

        if (MappedInput.IsDown(KeyFunctions.Up))
        {
            ViewCenter.Y -= scrollStep;
        }

        if (MappedInput.IsDown(KeyFunctions.Right))
        {
            ViewCenter.X += scrollStep;
        }

        if (MappedInput.IsDown(KeyFunctions.Down))
        {
            ViewCenter.Y += scrollStep;
        }

        // Keeps the view inside the sheet image: with a 320-pixel canvas, the centre X stays
        // between 160 and the sheet width minus 160. Vertically, the upper bound adds the text bar
        // height so the last tile rows can scroll up above the bar.
        ViewCenter.X = Math.Clamp(ViewCenter.X, CanvasSize.X / 2, Tileset.Tiles.Width - CanvasSize.X / 2);
        ViewCenter.Y = Math.Clamp(ViewCenter.Y, CanvasSize.Y / 2, Tileset.Tiles.Height - CanvasSize.Y / 2 + TextRegion.Height);
    }



    // ---- Render ----
    protected override void DoPreEntityRender()
    {
        GraphicsDevice.Clear(_BackgroundColor);

        // Tiles
        SpriteBatch.Begin(blendState: BlendState.NonPremultiplied, samplerState: SamplerState.PointClamp);
        // Tiles use point sampling so pixel art stays sharp; the labels are drawn in a second
        // batch with linear sampling.
        _Tilemap.Render(SpriteBatch, ViewRectangle);
        SpriteBatch.End();

        // Tile numbers & info
        SpriteBatch.Begin(blendState: BlendState.NonPremultiplied, samplerState: SamplerState.LinearClamp);
        // Tile range visible above the text bar, inclusive at both ends, so labels are drawn only
        // for on-screen cells.
        Point topLeft = _Tilemap.GetTileCoordinateForPixel(ViewRectangle.Left, ViewRectangle.Top);
        Point bottomRight = _Tilemap.GetTileCoordinateForPixel(ViewRectangle.Right, ViewRectangle.Bottom - TextRegion.Height);

        for (int y = topLeft.Y; y <= bottomRight.Y; ++y)
        {
            for (int x = topLeft.X; x <= bottomRight.X; ++x)
            {
                int index = _Tilemap.GetTileIndex(x, y);
                KeenTileInfo tileInfo = _Tilemap.GetTileInfo(x, y);
                // Centre of the cell in screen pixels: the cell's centre in sheet pixels minus the
                // view's top-left corner.
                Point position = new Point(x * Tileset.TileSize + Tileset.TileSize / 2, y * Tileset.TileSize + Tileset.TileSize / 2) - ViewRectangle.Location;
                string text;
                switch (_EditMode)
                {
                    case EditMode.Solidity:
                        text = tileInfo.Solidity switch
                        {
                            TileSolidity.NonSolid => ".",
                            TileSolidity.Solid => "S",
                            TileSolidity.Platform => "P",
                            _ => "?"
                        };
                        break;

                    case EditMode.Shape:
                        text = ""; // only colors
                        break;

                    case EditMode.Special:
                        text = tileInfo.Special switch
                        {
                            TileSpecial.None => ".",
                            TileSpecial.Deadly => "X",
                            TileSpecial.Pole => "P",
                            TileSpecial.NoHang => "!!",
                            TileSpecial.NoFallThrough => "^^",
                            _ => "?"
                        };
                        break;
                    
                    case EditMode.Foreground:
                        text = ""; // only colors
                        break;

                    case EditMode.AnimationTime:
                        if (tileInfo.AnimationTime <= 0)
                        {
                            text = ".";
                        }
                        else
                        {
                            text = tileInfo.AnimationTime.ToString();
                        }
                        break;

                    case EditMode.AnimationTile:
                        // A missing link or a self link shows "."; other links show the signed
                        // offset, with "+" added when the text starts with neither "-" nor ".".
                        if (tileInfo.AnimationNextTile == 0 || tileInfo.AnimationNextTile == index)
                        {
                            text = ".";
                        }
                        else
                        {
                            text = (tileInfo.AnimationNextTile - index).ToString();
                        }

                        if (text[0] != '-' && text[0] != '.')
                        {
                            text = "+" + text;
                        }
                        break;

                    case EditMode.SwitchTile:
                        if (tileInfo.SwitchNextTile == 0 || tileInfo.SwitchNextTile == index)
                        {
                            text = ".";
                        }
                        else
                        {
                            text = (tileInfo.SwitchNextTile - index).ToString();
                        }
                        
                        if (text[0] != '-' && text[0] != '.')
                        {
                            text = "+" + text;
                        }
                        break;

                    case EditMode.EraseProperties:
                        // "+" marks tiles that still hold info, which is what a click in erase
                        // mode would remove.
                        if (Tileset.TileHasInfo(index))
                        {
                            text = "+";
                        }
                        else
                        {
                            text = ".";
                        }
                        break;

                    default:
                        text = "";
                        break;
                }
                // Modes that draw only overlays leave the text empty and skip font drawing.
                if (text != "")
                {
                    _SmallFont.RenderSingleLine(SpriteBatch, text, position, 0, 0, Palette.White);
                }

                if (_EditMode == EditMode.Shape)
                {
                    // Overlay cells are 16x16 in rows of 8 on the overlay sheet, and shape cells
                    // start at cell 3; e.g. shape value 8 gives cell 11 at (48, 16). Non-solid
                    // tiles use cell 2, and platforms get cell 0 drawn on top.
                    int overlayIndex = (int)tileInfo.SolidityShape + 3;
                    if (tileInfo.Solidity == TileSolidity.NonSolid)
                    {
                        overlayIndex = 2;
                    }
                    Rectangle shapeOverlay = new Rectangle(position.X - 8, position.Y - 8, 16, 16);
                    SpriteBatch.Draw(Graphics.SolidityOverlays, shapeOverlay,
                        new Rectangle((overlayIndex % 8) * 16, (overlayIndex / 8) * 16, 16, 16), Color.White);

                    if (tileInfo.Solidity == TileSolidity.Platform)
                    {
                        SpriteBatch.Draw(Graphics.SolidityOverlays, shapeOverlay,
                            new Rectangle(0, 0, 16, 16), Color.White);
                    }
                }

                if (_EditMode == EditMode.Foreground)
                {
                    // Foreground cells start at cell 16, the first cell of the third overlay row;
                    // e.g. value 1 gives cell 17 at (16, 32).
                    int overlayIndex = (int)tileInfo.ForegroundShape + 16;
                    Rectangle shapeOverlay = new Rectangle(position.X - 8, position.Y - 8, 16, 16);
                    SpriteBatch.Draw(Graphics.SolidityOverlays, shapeOverlay,
                        new Rectangle((overlayIndex % 8) * 16, (overlayIndex / 8) * 16, 16, 16), Color.White);
                }
            }
        }
        SpriteBatch.End();

        SpriteBatch.Begin(blendState: BlendState.NonPremultiplied, samplerState: SamplerState.PointClamp);
        // Black bar behind the notification, drawn every frame even when there is no message.
        SpriteBatch.Draw(Graphics.Pixel, TextRegion, Palette.Black);
        SpriteBatch.End();

        // The message shows only while its timer, restarted by SetDisplayText, is above zero.
        if (_DisplayTextTime > 0)
        {
            SpriteBatch.Begin(blendState: BlendState.NonPremultiplied, samplerState: SamplerState.LinearClamp);
            _MediumFont.RenderSingleLine(SpriteBatch, _DisplayText, new Point(CanvasSize.X - 2, CanvasSize.Y - 2), 1, 1,
                Palette.White);
            SpriteBatch.End();
        }
    }
    /// <summary>
    /// Replaces any message still showing and restarts its timer at DISPLAY_TEXT_TIME.
    /// </summary>
    private void SetDisplayText(string text)
    {
        _DisplayText = text;
        _DisplayTextTime = DISPLAY_TEXT_TIME;
    }
}
