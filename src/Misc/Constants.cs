/*
 * Gathers the game's fixed numbers: tick rate, save slots, canvas and tile size, draw priorities,
 * collectible counts, and level and unlock values. The const fields are fixed when the code is
 * built. The static fields are filled from ExtConstants when the class is first used, so those
 * values come at run time and can be reassigned. The collectible totals size the CheckpointData
 * arrays and bound the indices it saves and loads.
 */
namespace GalaxyReimagined.Misc
{
	using GalaxyReimagined.Input;

	internal static class Constants
	{
		/// <summary>
		/// Update ticks per second; SpriteInstance divides this by an animation's FPS to get ticks
		/// per frame.
		/// </summary>
		public const int FRAMES_PER_SECOND = 60;
		public const int SAVE_SLOTS = 9;
		public const int EVENT_COUNT = 4;
		public const int UNLOCK_EXTRA_LIVES_EVENT = 2;
		public const int UNLOCK_EXTRA_SHOTS_EVENT = 3;

		public const int CANVAS_WIDTH = 320;
		public const int CANVAS_HEIGHT = 200;
		public const int TileSize = 64;

		public const int PRIORITY_BASE = 10;

		/// <summary>
		/// Layer priorities run from the background at -20, through the gameplay layers and
		/// entities, to the foreground at 20, front entities at 30 and the UI at 40.
		/// </summary>
		public const int PRIORITY_BACKGROUND_LAYER = -20;
		public const int PRIORITY_GAMEPLAY_LAYER_BACKGROUND = -10;
		public const int PRIORITY_ENTITIES_ITEMS = -1;
		public const int PRIORITY_ENTITIES = 0;
		public const int PRIORITY_GAMEPLAY_LAYER_FOREGROUND = 10;
		public const int PRIORITY_FOREGROUND_LAYER = 20;

		public const int PRIORITY_TO_FRONT_ENTITIES = 30;

		public const int PRIORITY_UI = 40;

		public const int PRIORITY_EXTRA_KEEN = 1;

		public const int POINT_ITEM_VARIANTS = 3;
		public const int GEM_COLORS = 4;

		public const int STANDARD_GNOSTICENE_COUNT = 8;
		/// <summary>
		/// Secret counts add to the totals that size CheckpointData's arrays and its load and save
		/// loops.
		/// </summary>
		public const int SECRET_GNOSTICENE_COUNT = 0;
		public const int STANDARD_BATTERY_COUNT = 16;
		public const int SECRET_BATTERY_COUNT = 0;
		public const int STANDARD_FUSE_COUNT = 4;
		public const int SECRET_FUSE_COUNT = 0;

		/// <summary>
		/// With the current values these totals are 8, 16 and 4.
		/// </summary>
		public const int TOTAL_GNOSTICENE_COUNT = STANDARD_GNOSTICENE_COUNT + SECRET_GNOSTICENE_COUNT;
		public const int TOTAL_BATTERY_COUNT = STANDARD_BATTERY_COUNT + SECRET_BATTERY_COUNT;
		public const int TOTAL_FUSE_COUNT = STANDARD_FUSE_COUNT + SECRET_FUSE_COUNT;

		/// <summary>
		/// Evaluates to 56.
		/// </summary>
		public const int FUSE_START_SWITCH_INDEX = 7 * 8;

		/// <summary>
		/// Static fields rather than const because their values come from ExtConstants at run time.
		/// </summary>
		public static int NEW_GAME_START_LEVEL = ExtConstants.GetIntConstant(ExtConstantKind.NewGameStartLevel);
		public static int NEW_GAME_MAP_LEVEL = ExtConstants.GetIntConstant(ExtConstantKind.NewGameMapLevel);
		public static int FINAL_LEVEL = ExtConstants.GetIntConstant(ExtConstantKind.FinalLevel);
		public static int FOOT_SECRET_LEVEL_INDEX = ExtConstants.GetIntConstant(ExtConstantKind.FootSecretUnlock);

		/// <summary>
		/// One array for each map direction, each read from its own ExtConstants kind.
		/// </summary>
		public static int[] MAP_UP_SECRET_UNLOCKS = ExtConstants.GetIntArrayConstant(ExtConstantKind.MapUpSecretUnlocks);
		public static int[] MAP_RIGHT_SECRET_UNLOCKS = ExtConstants.GetIntArrayConstant(ExtConstantKind.MapRightSecretUnlocks);
		public static int[] MAP_DOWN_SECRET_UNLOCKS = ExtConstants.GetIntArrayConstant(ExtConstantKind.MapDownSecretUnlocks);
		public static int[] MAP_LEFT_SECRET_UNLOCKS = ExtConstants.GetIntArrayConstant(ExtConstantKind.MapLeftSecretUnlocks);
		public static int SECRET_LEVEL_UNLOCK_COUNT = ExtConstants.GetIntConstant(ExtConstantKind.SecretUnlocks);

		public static int GNOSTICENES_TO_UNLOCK_FRIBBULUS_XAX = ExtConstants.GetIntConstant(ExtConstantKind.GnosticenesUnlockSecondWorld);
		public static int BATTERIES_TO_UNLOCK_FRIBBULUS_XAX = ExtConstants.GetIntConstant(ExtConstantKind.BatteriesUnlockSecondWorld);
		public static int GNOSTICENES_TO_UNLOCK_OMEGAMATIC = ExtConstants.GetIntConstant(ExtConstantKind.GnosticenesUnlockThirdWorld);
		public static int BATTERIES_TO_UNLOCK_OMEGAMATIC = ExtConstants.GetIntConstant(ExtConstantKind.BatteriesUnlockThirdWorld);

		/// <summary>
		/// A static array, so its contents can be changed at run time.
		/// </summary>
		public static KeyFunctions[] CONFIRM_KEYS = [KeyFunctions.Jump, KeyFunctions.Shoot, KeyFunctions.Pogo, KeyFunctions.Hook, KeyFunctions.Minimap];
	}

}
