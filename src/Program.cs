/*
 * Creates and runs the game, passing whether --import-tiled appears among the arguments.
 */
namespace GalaxyReimagined
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            using var game = new GalaxyGame(args.Contains("--import-tiled"));
            game.Run();
        }
    }
}
