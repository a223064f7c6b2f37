/*
 * Holds a snapshot of player progress and copies it to and from a DataItem tree. SaveToDataItem
 * clears the item and writes one child per value that is set, and LoadFromDataItem rebuilds every
 * field from such a tree, using defaults for absent keys. Counts are stored by key alone when one,
 * as an integer when above one, and not at all when zero. Flags are stored by presence alone.
 * Collected positions and switches become repeated children in list order. The bool arrays are
 * sized by the Constants totals, so every saved index must stay below them.
 */
namespace GalaxyReimagined.Misc
{
	using System;
	using System.Collections.Generic;
	using GalaxyReimagined.Files;
	using Microsoft.Xna.Framework;

	internal class CheckpointData
	{
		public int LevelIndex;
		/// <summary>
		/// Readonly lists are cleared and refilled in place on load, so references held elsewhere
		/// see the reloaded contents.
		/// </summary>
		public readonly List<Point> CollectedItemPositions = [];
		/// <summary>
		/// One count per gem color, indexed by color.
		/// </summary>
		public readonly int[] Gems = new int[Constants.GEM_COLORS];
		public int Keycards;
		public readonly List<int> Switches = [];
		public Point Position;
		public int Direction;
		public bool IsSwimming;
		public int Score;
		public readonly bool[] Gnosticenes = new bool[Constants.TOTAL_GNOSTICENE_COUNT];
		public readonly bool[] Batteries = new bool[Constants.TOTAL_BATTERY_COUNT];
		public readonly bool[] Fuses = new bool[Constants.TOTAL_FUSE_COUNT];
		public bool Pogo;
		public bool Stunner;
		public bool Wetsuit;
		public bool GrapplingHook;
		public bool RadarChip;

		private const string KEY_LEVEL = "LEVEL";
		private const string KEY_COLLECTED_ITEM = "COLLECTED_ITEM";
		private const string KEY_GEM = "GEM";
		private const string KEY_KEYCARD = "KEYCARD";
		private const string KEY_SWITCH = "SWITCH";
		private const string KEY_POSITION = "POSITION";
		private const string KEY_DIRECTION = "DIRECTION";
		private const string KEY_SWIMMING = "SWIMMING";
		private const string KEY_SCORE = "SCORE";
		private const string KEY_GNOSTICENE = "GNOSTICENE";
		private const string KEY_BATTERY = "BATTERY";
		private const string KEY_FUSE = "FUSE";
		private const string KEY_POGO = "POGO";
		private const string KEY_STUNNER = "STUNNER";
		private const string KEY_WETSUIT = "WETSUIT";
		private const string KEY_GRAPPLING_HOOK = "GRAPPLING_HOOK";
		private const string KEY_RADAR_CHIP = "RADAR_CHIP";

		public void LoadFromDataItem(DataItem item)
		{
			// A missing level key gives level index 0.
			this.LevelIndex = item.GetChildValueInt(KEY_LEVEL, 0);

			// Cleared first so that loading into a reused instance does not append to the entries
			// of an earlier checkpoint.
			this.CollectedItemPositions.Clear();
			foreach (DataItem subitem in item.GetChildren(KEY_COLLECTED_ITEM))
			{
				this.CollectedItemPositions.Add(subitem.ValuePoint);
			}

			for (int i = 0; i < Constants.GEM_COLORS; i++)
			{
				// Keys are "GEM" plus the color index, e.g. "GEM2". Math.Max makes any present key
				// count as at least one, which matches the bare key that save writes for a count
				// of one.
				if (item.GetChildExists(KEY_GEM + i.ToString()))
				{
					this.Gems[i] = Math.Max(1, item.GetChildValueInt(KEY_GEM + i.ToString(), 0));
				}
				else
				{
					this.Gems[i] = 0;
				}
			}
			// Same encoding as the gems: a bare key means one keycard and an absent key means
			// zero.
			if (item.GetChildExists(KEY_KEYCARD))
			{
				this.Keycards = Math.Max(1, item.GetChildValueInt(KEY_KEYCARD, 0));
			}
			else
			{
				this.Keycards = 0;
			}

			this.Switches.Clear();
			foreach (DataItem subitem in item.GetChildren(KEY_SWITCH))
			{
				this.Switches.Add(subitem.ValueInt);
			}

			this.Position = item.GetChildValuePoint(KEY_POSITION, null);
			// A missing direction key gives direction 1.
			this.Direction = item.GetChildValueInt(KEY_DIRECTION, 1);
			// Swimming is saved as a bare key only when true, so presence alone decides it.
			this.IsSwimming = item.GetChildExists(KEY_SWIMMING);
			this.Score = item.GetChildValueInt(KEY_SCORE, 0);

			// All three arrays are reset before marking because save writes only the true indices,
			// and stale true entries would otherwise survive a load.
			for (int i = 0; i < Constants.TOTAL_GNOSTICENE_COUNT; i++)
			{
				this.Gnosticenes[i] = false;
			}
			for (int i = 0; i < Constants.TOTAL_BATTERY_COUNT; i++)
			{
				this.Batteries[i] = false;
			}
			for (int i = 0; i < Constants.TOTAL_FUSE_COUNT; i++)
			{
				this.Fuses[i] = false;
			}
			// Each child's integer is an array index and must be below TOTAL_GNOSTICENE_COUNT, or
			// the assignment throws; the same holds for batteries and fuses below.
			foreach (DataItem subitem in item.GetChildren(KEY_GNOSTICENE))
			{
				this.Gnosticenes[subitem.ValueInt] = true;
			}
			foreach (DataItem subitem in item.GetChildren(KEY_BATTERY))
			{
				this.Batteries[subitem.ValueInt] = true;
			}
			foreach (DataItem subitem in item.GetChildren(KEY_FUSE))
			{
				this.Fuses[subitem.ValueInt] = true;
			}

			this.Pogo = item.GetChildExists(KEY_POGO);
			this.Stunner = item.GetChildExists(KEY_STUNNER);
			this.Wetsuit = item.GetChildExists(KEY_WETSUIT);
			this.GrapplingHook = item.GetChildExists(KEY_GRAPPLING_HOOK);
			this.RadarChip = item.GetChildExists(KEY_RADAR_CHIP);
		}

		public void SaveToDataItem(DataItem item)
		{
			// Starting from an empty item keeps repeated AddChild calls from piling onto the
			// children of an earlier save.
			item.Children.Clear();

			item.SetChildValueInt(KEY_LEVEL, this.LevelIndex);

			foreach (Point point in this.CollectedItemPositions)
			{
				item.AddChildValuePoint(KEY_COLLECTED_ITEM, point);
			}

			for (int i = 0; i < Constants.GEM_COLORS; i++)
			{
				// A count of 1 writes a bare key, above 1 writes the number, and 0 or less writes
				// nothing, which load reads back as 0.
				if (this.Gems[i] == 1)
				{
					item.GetOrAddChild(KEY_GEM + i.ToString());
				}
				else if (this.Gems[i] > 1)
				{
					item.SetChildValueInt(KEY_GEM + i.ToString(), this.Gems[i]);
				}
			}
			if (this.Keycards == 1)
			{
				item.GetOrAddChild(KEY_KEYCARD);
			}
			else if (this.Keycards > 1)
			{
				item.SetChildValueInt(KEY_KEYCARD, this.Keycards);
			}

			foreach (int switchValue in this.Switches)
			{
				// AddChild rather than SetChild, so each switch value becomes its own repeated
				// child and duplicates are kept.
				item.AddChildValueInt(KEY_SWITCH, switchValue);
			}

			item.SetChildValuePoint(KEY_POSITION, this.Position);
			item.SetChildValueInt(KEY_DIRECTION, this.Direction);
			if (this.IsSwimming)
			{
				item.GetOrAddChild(KEY_SWIMMING);
			}
			item.SetChildValueInt(KEY_SCORE, this.Score);

			// Only the indices that are set are written, each as a separate child whose value is
			// the index.
			for (int i = 0; i < Constants.TOTAL_GNOSTICENE_COUNT; i++)
			{
				if (this.Gnosticenes[i])
				{
					item.AddChildValueInt(KEY_GNOSTICENE, i);
				}
			}
			for (int i = 0; i < Constants.TOTAL_BATTERY_COUNT; i++)
			{
				if (this.Batteries[i])
				{
					item.AddChildValueInt(KEY_BATTERY, i);
				}
			}
			for (int i = 0; i < Constants.TOTAL_FUSE_COUNT; i++)
			{
				if (this.Fuses[i])
				{
					item.AddChildValueInt(KEY_FUSE, i);
				}
			}

			if (this.Pogo)
			{
				item.GetOrAddChild(KEY_POGO);
			}
			if (this.Stunner)
			{
				item.GetOrAddChild(KEY_STUNNER);
			}
			if (this.Wetsuit)
			{
				item.GetOrAddChild(KEY_WETSUIT);
			}
			if (this.GrapplingHook)
			{
				item.GetOrAddChild(KEY_GRAPPLING_HOOK);
			}
			if (this.RadarChip)
			{
				item.GetOrAddChild(KEY_RADAR_CHIP);
			}
		}

	}

}
