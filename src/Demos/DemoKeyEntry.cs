using GalaxyReimagined.Input;

namespace GalaxyReimagined.Demos
{
	internal class DemoKeyEntry
	{
		/// <summary>
		/// Frame on which the key's state changed.
		/// </summary>
		public int Frame;
		public KeyFunctions Key;

		/// <summary>
		/// Creates a new demo key entry.
		/// </summary>
		public DemoKeyEntry(int frame, KeyFunctions key)
		{
			Frame = frame;
			Key = key;
		}
	}
}
