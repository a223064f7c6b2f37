/*
 * Checks that the game starts and stops: thirty real frames must leave a non-black pixel in the
 * back buffer, and a QuitView on the stack must set Terminate after one update.
 */
using GalaxyReimagined.Views;
using Microsoft.Xna.Framework;

namespace GalaxyReimagined.Tests;

[Collection("Game")]
public class StartTests(GameFixture fixture)
{
    [Fact]
    public void GameStartsOnTheTitleMenu()
    {
        for (int i = 0; i < 30; i++)
            fixture.Game.RunOneFrame();
        // The buffer has one Color for each back-buffer pixel, width times height.
        Color[] pixels = new Color[fixture.Game.GraphicsDevice.PresentationParameters.BackBufferWidth * fixture.Game.GraphicsDevice.PresentationParameters.BackBufferHeight];
        fixture.Game.GraphicsDevice.GetBackBufferData(pixels);
        Assert.Contains(pixels, p => p != Color.Black);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        ViewManager viewManager = fixture.NewViewManager();
        viewManager.AddViewToStack(new QuitView(viewManager));
        fixture.Run(1, viewManager);
        Assert.True(viewManager.Terminate);
    }
}
