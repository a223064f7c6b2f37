namespace GalaxyReimagined
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            using var game = new GalaxyGame();
            game.Run();
        }
    }
}
