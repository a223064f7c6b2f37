using GalaxyReimagined.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalaxyReimagined.Tests;

/// <summary>
/// Sprite animation timing, sprite sheets on disk and where text lands.
/// </summary>
[Collection("Game")]
public class DrawingTests(GameFixture fixture)
{
    [Fact]
    public void AnimationsKeepTheirFileRateAndSheetsKeepTheirNumberedNames()
    {
        GraphicsDevice device = fixture.Game.GraphicsDevice;
        Sprite slug = SpriteFile.LoadAllSpriteFiles(device, "data/sprites/slug.txt");
        // 8 frames a second is 7.5 updates a frame: the second frame starts on the 16th update.
        SpriteInstance instance = new(slug);
        for (int i = 0; i < 15; i++)
            instance.Update();
        Assert.Equal(1, instance.FrameIndex);
        // A file without a rate holds its frame.
        slug.Animations[0].IdealFramesPerSecond = 0;
        instance.Update();
        Assert.Equal(1, instance.FrameIndex);

        string file = Path.Combine(Path.GetTempPath(), "galaxy-tests-" + Environment.ProcessId, "sheets", "two.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        Sprite twoSheets = new(device, [slug.Spritesheets[0], slug.Spritesheets[0]]);
        twoSheets.Animations.AddRange(slug.Animations);
        SpriteFile.SaveAllSpriteFiles(file, twoSheets);
        Assert.True(File.Exists(Path.ChangeExtension(file, null) + "-001.png"));
        Assert.Equal(2, SpriteFile.LoadAllSpriteFiles(device, file).Spritesheets.Length);
    }

    [Fact]
    public void TextLeftOfTheCanvasIsDrawnWhereItIsPlaced()
    {
        GraphicsDevice device = fixture.Game.GraphicsDevice;
        using RenderTarget2D target = new(device, 32, 16);
        using SpriteBatch batch = new(device);
        bool Visible(int x)
        {
            device.SetRenderTarget(target);
            device.Clear(Color.Transparent);
            batch.Begin();
            fixture.ViewManager.LargeFont.RenderSingleLine(batch, "W", new Point(x, 0), -1, -1, Color.White);
            batch.End();
            device.SetRenderTarget(null);
            Color[] pixels = new Color[32 * 16];
            target.GetData(pixels);
            return pixels.Any(p => p.A > 0);
        }
        Assert.True(Visible(2));
        Assert.False(Visible(-50));
    }
}
