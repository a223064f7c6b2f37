namespace GalaxyReimagined.Views
{
    /// <summary>
    /// One line of the wrist menu and what choosing it does.
    /// </summary>
    internal class MenuOption
    {
        public string Text { get; }

        public Action Action { get; }

        public MenuOption(string text, Action action)
        {
            Text = text;
            Action = action;
        }
    }
}
