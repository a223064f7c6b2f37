/*
 * Runs one level or world map. The constructor prepares the layers, solidity map, tile animations,
 * Keen and one entity per icon allowed at the current difficulty, replays a checkpoint's switches
 * and broken fuses, and records the slot's current level. Entities call back into the public
 * methods to switch tiles, register collected items, rescue Gnosticenes, set checkpoints and
 * complete or leave the level, and leaving goes through SwitchToNewView. Each update handles demo
 * or player input and cheats before the entities move, then refreshes changed solidity, suspends
 * distant entities and opens the fail menu once Keen is suspended.
 */
using GalaxyReimagined.Behaviors;
using GalaxyReimagined.Debugging;
using GalaxyReimagined.Demos;
using GalaxyReimagined.Entities;
using GalaxyReimagined.Entities.Collectibles;
using GalaxyReimagined.Entities.EnemiesK4;
using GalaxyReimagined.Entities.EnemiesK5;
using GalaxyReimagined.Entities.EnemiesK6;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Entities.Map;
using GalaxyReimagined.Input;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using GalaxyReimagined.UserData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalaxyReimagined.Views
{
    /// <summary>
    /// Plays one level or world map: builds the entities from the level's icons, keeps the run's
    /// score, switches, collected items and checkpoint, and leads on to the next view when the
    /// level is completed, failed or left.
    /// </summary>
    internal class GameplayView : BaseView
    {
        /// <summary>
        /// Path arrows in the order up, right, down, left and then the diagonals; a Slicestar with
        /// one of these on the tile above it becomes the path-following kind.
        /// </summary>
        public static readonly IconValues[] DIRECTIONAL_ICONS = [IconValues.PathUp, IconValues.PathRight, IconValues.PathDown, IconValues.PathLeft, IconValues.PathUpRight, IconValues.PathDownRight, IconValues.PathDownLeft, IconValues.PathUpLeft];
        public static readonly IconValues[] SECONDARY_DIRECTIONAL_ICONS = [IconValues.SecondaryPathUp, IconValues.SecondaryPathRight, IconValues.SecondaryPathDown, IconValues.SecondaryPathLeft, IconValues.SecondaryPathUpRight, IconValues.SecondaryPathDownRight, IconValues.SecondaryPathDownLeft, IconValues.SecondaryPathUpLeft];

        /// <summary>
        /// How far outside the view (in pixels) entities keep running.
        /// </summary>
        private const int SUSPEND_MARGIN = 64;
        /// <summary>
        /// Lifetime of a cheat message, counted down once per render in DoPostEntityRender rather
        /// than per update.
        /// </summary>
        private const int CHEAT_MESSAGE_UPDATES = 120;

        public readonly Level Level;
        public readonly int LevelIndex;
        public readonly SolidityMap SolidityMap;
        /// <summary>
        /// Physics-layer tiles switched since the last update; DoPostEntityUpdate regenerates the
        /// solidity map for just these and then empties the list.
        /// </summary>
        public readonly List<Point> NeedRegenerateSolidityMapTiles = [];
        /// <summary>
        /// Vertical scroll blocks keyed by their pixel x, with any partial cutoff along y;
        /// ScrollBlocksY holds horizontal ones keyed by pixel y with cutoffs along x.
        /// </summary>
        public readonly List<ScrollBlock> ScrollBlocksX = [];
        public readonly List<ScrollBlock> ScrollBlocksY = [];
        /// <summary>
        /// Restored from a checkpoint; on completion it raises the level's high score and sets
        /// Perfect when it reaches the ideal sum of point items.
        /// </summary>
        public int Score;
        public CheckpointData? Checkpoint;
        /// <summary>
        /// Collectibles gained this run; a checkpoint copies them and CompleteLevel ORs them into
        /// the level's save record.
        /// </summary>
        public bool[] Batteries = new bool[Constants.TOTAL_BATTERY_COUNT];
        public bool[] Fuses = new bool[Constants.TOTAL_FUSE_COUNT];
        public bool[] Gnosticenes = new bool[Constants.TOTAL_GNOSTICENE_COUNT];
        /// <summary>
        /// Set by the first StartNewLevel call, or by exiting to the menu, so later requests during
        /// the same fade-out are ignored.
        /// </summary>
        public bool StartingNewLevel { get; private set; }
        public readonly bool IsMap;

        /// <summary>
        /// Pixel positions, as IconPixelPosition gives them, of items picked up; a checkpoint
        /// stores them so those items are not rebuilt.
        /// </summary>
        private readonly List<Point> _CollectedItems = [];
        /// <summary>
        /// Switch indices in the order they were applied, repeats included, so a checkpoint can
        /// replay them.
        /// </summary>
        private readonly List<int> _Switches = [];
        private readonly KeenEntity _Keen;
        private readonly QEDEntity? _QED;
        private readonly Demo? _Demo;
        /// <summary>
        /// Demo being recorded from player input; null when not recording or once SaveRecordedDemo
        /// has written it.
        /// </summary>
        private Demo? _RecordedDemo;
        /// <summary>
        /// Functions held down in demo playback, carried between updates to derive Pressed, Held
        /// and Released.
        /// </summary>
        private readonly HashSet<KeyFunctions> _DemoKeysDown = [];
        /// <summary>
        /// Counts DoPreEntityUpdate calls; demo recording and playback both key their entries to
        /// it.
        /// </summary>
        private int _Frame;
        private bool _Completed;
        private bool _Failed;
        /// <summary>
        /// True when the run started from a checkpoint or set one; such a completion does not earn
        /// NoCheckpoints and plays the other exit sound.
        /// </summary>
        private bool _CheckpointUsed;
        private string _CheatMessage = "";
        private int _CheatMessageUpdates;

        private SaveData SaveData => ViewManager.SaveData;

        /// <summary>
        /// The order of steps matters: checkpoint state is restored before icon entities are built,
        /// Keen exists before them, and solidity is regenerated only after every tile switch.
        /// </summary>
        public GameplayView(ViewManager viewManager, Level level, int levelIndex, CheckpointData? checkpoint, Demo? demo = null) : base(viewManager)
        {
            Level = level;
            LevelIndex = levelIndex;
            Checkpoint = checkpoint;
            _CheckpointUsed = checkpoint != null;
            _Demo = demo;
            IsMap = level.Icons.Any(i => i.Value == IconValues.KeenMap);
            // Reseeded before any entity is created, so every entity constructor draws from the
            // newly seeded randomizer.
            Randomizer.GlobalRandomizer.Reseed(level, SaveData.Difficulty);
            // Layers are prepared before the solidity map is built from the level.
            foreach (var layer in level.Layers)
                layer.Prepare();
            SolidityMap = new SolidityMap(level);

            // Restored before icons are processed, so CreateIconEntity already skips items
            // collected before the checkpoint.
            if (checkpoint != null)
            {
                _CollectedItems.AddRange(checkpoint.CollectedItemPositions);
                Score = checkpoint.Score;
                checkpoint.Batteries.CopyTo(Batteries, 0);
                checkpoint.Fuses.CopyTo(Fuses, 0);
                checkpoint.Gnosticenes.CopyTo(Gnosticenes, 0);
            }
            // Secret tiles switch before the renderers are added and the animation scan runs, so
            // both see the switched tiles.
            if (IsMap)
                ApplyMapSecrets();

            // The physics layer is drawn twice: whole at its background priority, and at
            // foreground priority limited by DrawCondition to tiles that have a foreground shape.
            AddTilemapRenderer(0, false, Constants.PRIORITY_BACKGROUND_LAYER);
            AddTilemapRenderer(1, false, Constants.PRIORITY_GAMEPLAY_LAYER_BACKGROUND);
            AddTilemapRenderer(1, true, Constants.PRIORITY_GAMEPLAY_LAYER_FOREGROUND).DrawCondition = ti => ti.ForegroundShape != Tilemaps.TileForeground.None;
            AddTilemapRenderer(2, false, Constants.PRIORITY_FOREGROUND_LAYER);
            // Each tile that animates or has a switch successor, on any layer, gets its own
            // AnimateTileEntity; a 100 by 50 level scans 5000 tiles per layer.
            for (int l = 0; l < Level.LAYER_COUNT; l++)
                for (int y = 0; y < level.Height; y++)
                    for (int x = 0; x < level.Width; x++)
                    {
                        var info = level.Layers[l].GetTileInfo(x, y);
                        if (info.AnimationTime > 0 || info.SwitchNextTile != 0)
                            new AnimateTileEntity(viewManager, this, l, new Point(x, y)).SetParent(RootEntity);
                    }

            // Keen is created before the icon entities, since CreateIconEntity reads his position
            // for Lindsey's respawn facing.
            _Keen = CreateKeen();
            _Keen.SetParent(RootEntity);
            // An icon is built only if no difficulty marker on its tile excludes the current
            // difficulty.
            foreach (var icon in level.Icons.ToList())
                if (IsIconForDifficulty(icon.Position))
                    CreateIconEntity(icon);
            // Gnosticenes placed already rescued run their special-event check once all entities
            // exist.
            foreach (var entity in RootEntity.Children.OfType<GnosticeneEntity>().Where(g => g.Rescued))
                entity.CheckSpecialEvent();
            new StatusBoxEntity(viewManager, this, level.StatusBoxCollectibleType).SetParent(RootEntity);
            if (IsMap)
                new LevelInfoBoxEntity(viewManager, this).SetParent(RootEntity);

            // Looked up after all icons are built; SolidityMap.Regenerate takes it here and in
            // every later partial regeneration.
            _QED = RootEntity.Children.OfType<QEDEntity>().FirstOrDefault();
            if (checkpoint != null)
            {
                // Switches replay in their recorded order, and a gem holder counts as filled when
                // its switch index is in the list.
                foreach (int switchIndex in checkpoint.Switches)
                    ApplySwitch(switchIndex);
                foreach (var holder in RootEntity.Children.OfType<GemHolderEntity>().Where(h => checkpoint.Switches.Contains(h.SwitchIndex)))
                    holder.Full = true;
            }
            // Fuses set in the run state, which came from a checkpoint, start out broken.
            for (int i = 0; i < Fuses.Length; i++)
                if (Fuses[i])
                    foreach (var fuse in RootEntity.Children.OfType<FuseEntity>().Where(f => f.FuseIndex == i))
                        fuse.Break();
            // Regenerated after all the switching above and before the first update.
            SolidityMap.Regenerate(null, _QED);

            if (Cheats.MapDumpMode)
                DumpMap();
            // Without a checkpoint the recording starts from one made at Keen's start, so playback
            // begins from the same state.
            if (demo == null && Cheats.RecordDemoMode && !IsMap)
                _RecordedDemo = new Demo { LevelIndex = levelIndex, Difficulty = SaveData.Difficulty, Checkpoint = checkpoint ?? MakeCheckpoint(_Keen.InternalPosition, _Keen.Direction < 0) };
            // Demo playback leaves the slot untouched.
            if (demo == null)
            {
                // The slot resumes in the level being played, from the checkpoint it started at.
                SaveData.CurrentLevel = levelIndex;
                SaveData.Checkpoint = checkpoint;
                SaveSaveData();
            }
            ScrollEntity.InstantJumpNextUpdate = true;
            AudioManager.Music.PlayMusic(PathConstants.MUSIC_FOLDER + level.Music);
        }

        protected override void DoInitialize()
        {
        }

        /// <summary>
        /// Adds a renderer for one layer at the given priority and returns it so the caller can set
        /// a DrawCondition.
        /// </summary>
        private TilemapRenderEntity AddTilemapRenderer(int layer, bool front, int priority)
        {
            TilemapRenderEntity renderer = new(ViewManager, this, Level.Layers[layer], front);
            renderer.SetRenderPriority(priority);
            renderer.SetParent(RootEntity);
            return renderer;
        }

        #region Level building

        /// <summary>
        /// Chooses Keen's state and place: map, swimming from a checkpoint, or normal, facing the
        /// checkpoint's direction or else the start icon's.
        /// </summary>
        private KeenEntity CreateKeen()
        {
            LevelIcon? start = Level.Icons.FirstOrDefault(i => i.Value is IconValues.KeenRight or IconValues.KeenLeft or IconValues.KeenMap);
            // A negative checkpoint direction faces left; without a checkpoint only a KeenLeft
            // start icon does.
            bool left = Checkpoint != null ? Checkpoint.Direction < 0 : start?.Value == IconValues.KeenLeft;
            KeenCreationState state = IsMap ? KeenCreationState.Map
                : Checkpoint != null && Checkpoint.IsSwimming ? (left ? KeenCreationState.SwimmingLeft : KeenCreationState.SwimmingRight)
                : left ? KeenCreationState.NormalLeft : KeenCreationState.NormalRight;
            KeenEntity keen = new(state, ViewManager, this, Level.Layers[Level.PHYSICS_LAYER]);
            // Without a start icon Keen keeps whatever position his constructor set.
            if (start != null)
                keen.Position = IconPixelPosition(start.Value.Position);
            // Point.Zero means no stored map position, which is what Clear and the world menu
            // leave behind.
            if (IsMap && SaveData.LastMapPosition != Point.Zero)
                keen.InternalPosition = SaveData.LastMapPosition;
            // A checkpoint only places Keen outside maps; its tools are ORed in so none Keen
            // already has are lost.
            if (Checkpoint != null && !IsMap)
            {
                keen.InternalPosition = Checkpoint.Position;
                Checkpoint.Gems.CopyTo(keen.Gems, 0);
                keen.Keycards = Checkpoint.Keycards;
                keen.HasPogo |= Checkpoint.Pogo;
                keen.HasWetsuit |= Checkpoint.Wetsuit;
                keen.HasGrapplingHook |= Checkpoint.GrapplingHook;
                keen.HasRadarChip |= Checkpoint.RadarChip;
                // A negative StunnerAmmo means no stunner, matching how MakeCheckpoint and
                // CompleteLevel read it.
                if (Checkpoint.Stunner && keen.StunnerAmmo < 0)
                    keen.StunnerAmmo = KeenEntity.INITIAL_STUNNER_AMMO;
            }
            return keen;
        }

        /// <summary>
        /// Entities stand on the bottom of the icon's tile, centred on it.
        /// </summary>
        private static Point IconPixelPosition(Point tile) => new(tile.X * Tileset.TILE_SIZE + 8, (tile.Y + 1) * Tileset.TILE_SIZE);

        /// <summary>
        /// The same point as IconPixelPosition scaled by POSITION_FACTOR, less one unit, so the
        /// feet rest in the last internal unit of the icon's tile rather than on the tile below.
        /// </summary>
        private static Point IconInternalPosition(Point tile) => new((tile.X * Tileset.TILE_SIZE + 8) * BaseEntity.POSITION_FACTOR, (tile.Y + 1) * Tileset.TILE_SIZE * BaseEntity.POSITION_FACTOR - 1);

        /// <summary>
        /// A tile can carry several icons, so this yields every value on it.
        /// </summary>
        private IEnumerable<IconValues> IconsAt(Point tile) => Level.Icons.Where(i => i.Position == tile).Select(i => i.Value);

        /// <summary>
        /// One difficulty marker on a tile removes every icon on that tile outside its
        /// difficulties; for example a Bloog sharing a tile with NormalHardOnly is not built on
        /// Easy. The comparisons rely on Easy &lt; Normal &lt; Hard.
        /// </summary>
        private bool IsIconForDifficulty(Point tile)
        {
            GameDifficulty difficulty = SaveData.Difficulty;
            foreach (IconValues value in IconsAt(tile))
            {
                if ((value == IconValues.EasyOnly && difficulty != GameDifficulty.Easy)
                    || (value == IconValues.EasyNormalOnly && difficulty > GameDifficulty.Normal)
                    || (value == IconValues.NormalHardOnly && difficulty < GameDifficulty.Normal)
                    || (value == IconValues.HardOnly && difficulty != GameDifficulty.Hard))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds at most one entity per icon; values matching no range and no case yield none. A
        /// negative link becomes index 0 for Gnosticenes, batteries and fuses, a LevelFlag only
        /// shows once its linked level is completed, and door targets come from FindDoorExit.
        /// </summary>
        private void CreateIconEntity(LevelIcon icon)
        {
            IconValues value = icon.Value;
            // The tile's link, used by many icons as an index or parameter.
            int link = Level.GetLinkAtTile(icon.Position.X, icon.Position.Y);
            Point internalPosition = IconInternalPosition(icon.Position);
            BaseEntity? entity = null;

            // These range checks rely on each family of icons being consecutive in IconValues,
            // with the offset picking the colour, kind or variant.
            if (value >= IconValues.CandyStick && value <= IconValues.Sundae)
            {
                // i / POINT_ITEM_VARIANTS picks the value and i % POINT_ITEM_VARIANTS the sprite;
                // with three variants, i = 4 gives POINT_VALUES[1] = 200 and variant 1.
                int i = value - IconValues.CandyStick;
                entity = new PointsEntity(ViewManager, this, SaveData.POINT_VALUES[i / Constants.POINT_ITEM_VARIANTS], i % Constants.POINT_ITEM_VARIANTS);
            }
            else if (value >= IconValues.PlatformGrey && value <= IconValues.PlatformYellow)
                entity = new GoplatEntity(ViewManager, this, (GoplatKind)(value - IconValues.PlatformGrey), internalPosition);
            else if (value >= IconValues.FallPlatformGrey && value <= IconValues.FallPlatformYellow)
                entity = new FallplatEntity(ViewManager, this, (GoplatKind)(value - IconValues.FallPlatformGrey), internalPosition);
            else if (value >= IconValues.RedGem && value <= IconValues.GreenGem)
                entity = new GemEntity(ViewManager, this, value - IconValues.RedGem);
            else if (value >= IconValues.LifewaterFlask && value <= IconValues.BigViva)
                entity = new OneUpEntity(ViewManager, this, value - IconValues.LifewaterFlask);
            else if (value >= IconValues.DartUp && value <= IconValues.BlastLeft)
                entity = new ShooterEntity(ViewManager, this, DIRECTIONS[(value - IconValues.DartUp) % 4], value <= IconValues.DartLeft);
            else if (value >= IconValues.RedGemHolder && value <= IconValues.GreenGemHolder)
                entity = new GemHolderEntity(ViewManager, this, value - IconValues.RedGemHolder, link);
            else if (value >= IconValues.BloogletRedGem && value <= IconValues.BloogletGreenGem)
                entity = new BloogletEntity(ViewManager, this, value - IconValues.BloogletRedGem, true);
            else if (value >= IconValues.Link00 && IsMap && IconsAt(icon.Position).All(v => v >= IconValues.Link00) && LoadLevelView.FindLevelFilename(icon.Link) != "")
                // A link alone on a map tile is a level's entrance; beside another icon it is that icon's parameter.
                entity = new LevelWarpEntity(ViewManager, this, icon.Link);
            else
                entity = value switch
                {
                    IconValues.Gnosticene or IconValues.GnosticeneRescued => new GnosticeneEntity(ViewManager, this) { GnosticeneIndex = Math.Max(link, 0), Rescued = value == IconValues.GnosticeneRescued },
                    IconValues.Lindsey => new LindseyEntity(ViewManager, this),
                    IconValues.Wetsuit => new WetsuitEntity(ViewManager, this),
                    IconValues.GrapplingHook => new GrapplingHookItemEntity(ViewManager, this),
                    IconValues.Stunner => new StunnerEntity(ViewManager, this),
                    IconValues.Pogo => new PogoEntity(ViewManager, this),
                    IconValues.RadarChip => new RadarChipEntity(ViewManager, this),
                    IconValues.Battery => new BatteryEntity(ViewManager, this) { BatteryIndex = Math.Max(link, 0) },
                    IconValues.Keycard => new KeycardEntity(ViewManager, this),
                    IconValues.StunnerAmmo => new StunnerAmmoEntity(ViewManager, this),
                    IconValues.HookPoint => new HookPointEntity(ViewManager, this),
                    IconValues.BWBEntry => new BWBEntryEntity(ViewManager, this),
                    IconValues.MapElevator => new ElevatorEntity(ViewManager, this) { MatchIndex = link },
                    IconValues.Foot => IsMap ? new MapFootEntity(ViewManager, this) : new FootEntity(ViewManager, this),
                    IconValues.Fuse => new FuseEntity(ViewManager, this) { FuseIndex = Math.Max(link, 0) },
                    IconValues.BipLight => new BipLightEntity(ViewManager, this, link),
                    IconValues.BipDoor => new DoorEntity(ViewManager, this, Point.Zero) { BipCount = link },
                    IconValues.QED => new QEDEntity(ViewManager, this) { SwitchIndex = link },
                    IconValues.QEDTimer => new QEDTimerEntity(ViewManager, this),
                    IconValues.StealthDoor => new DoorEntity(ViewManager, this, FindDoorExit(link)) { Stealth = true },
                    IconValues.SecretUnlockDoor => new DoorEntity(ViewManager, this, FindDoorExit(-1)) { SecretUnlock = link },
                    IconValues.ConveyorLeft => new ConveyorEntity(ViewManager, this, -1) { SwitchIndex = link },
                    IconValues.ConveyorRight => new ConveyorEntity(ViewManager, this, 1) { SwitchIndex = link },
                    IconValues.KeycardDoorEnter => new DoorEntity(ViewManager, this, FindDoorExit(-1)) { KeycardLink = link },
                    IconValues.DoorEnter => new DoorEntity(ViewManager, this, FindDoorExit(link)),
                    IconValues.SwitchOnce => new SwitchEntity(ViewManager, this, link) { SwitchLimit = 1 },
                    IconValues.SwitchInfinite => new SwitchEntity(ViewManager, this, link),
                    IconValues.SwitchHitTop => new SwitchEntity(ViewManager, this, link) { SwitchDirection = -1 },
                    IconValues.SwitchHitBottom => new SwitchEntity(ViewManager, this, link) { SwitchDirection = 1 },
                    IconValues.WaterBoundary => new WaterBoundaryEntity(ViewManager, this),
                    IconValues.LevelFlag when link >= 0 && SaveData[link].Completed => new DecorationEntity(ViewManager, this, SpriteFilenames.LEVEL_COMPLETE_FLAG),
                    IconValues.LickUnderwater => new LickEntity(ViewManager, this) { Submerged = true },
                    IconValues.Egg => new BlueBirdEggEntity(ViewManager, this),
                    IconValues.Bird => new BlueBirdEntity(ViewManager, this, internalPosition),
                    IconValues.Skypest => new SkypestEntity(ViewManager, this, internalPosition),
                    IconValues.Mine => new MineEntity(ViewManager, this, internalPosition),
                    IconValues.Volteface => new VoltefaceEntity(ViewManager, this, internalPosition),
                    IconValues.Ampton => new LittleAmptonEntity(ViewManager, this),
                    IconValues.Slicestar => HasPathArrowAbove(icon.Position) ? new SlicestarPathEntity(ViewManager, this, internalPosition) : new SlicestarBounceEntity(ViewManager, this),
                    IconValues.ShikadiMaster => new ShikadiMasterSpawnEntity(ViewManager, this),
                    IconValues.Blooguard => new BlooguardEntity(ViewManager, this, GetPaintColor(icon.Position)),
                    IconValues.Bloog => new BloogEntity(ViewManager, this, GetPaintColor(icon.Position)),
                    IconValues.Blooglet => new BloogletEntity(ViewManager, this, GetPaintColor(icon.Position)),
                    IconValues.VariableBloogEasyNormalSplit => SaveData.Difficulty <= GameDifficulty.Easy ? new BloogletEntity(ViewManager, this, GetPaintColor(icon.Position)) : new BloogEntity(ViewManager, this, GetPaintColor(icon.Position)),
                    IconValues.VariableBloogNormalHardSplit => SaveData.Difficulty <= GameDifficulty.Normal ? new BloogEntity(ViewManager, this, GetPaintColor(icon.Position)) : new BlooguardEntity(ViewManager, this, GetPaintColor(icon.Position)),
                    IconValues.Bip => new BipEntity(ViewManager, this),
                    IconValues.Berkeloid => new BerkeloidEntity(ViewManager, this),
                    IconValues.Wormouth => new WormouthEntity(ViewManager, this),
                    IconValues.Thundercloud => new ThundercloudEntity(ViewManager, this),
                    IconValues.Inchworm => new InchwormEntity(ViewManager, this),
                    IconValues.Bounder => new BounderEntity(ViewManager, this),
                    IconValues.Lick => new LickEntity(ViewManager, this),
                    IconValues.Dopefish => new DopefishEntity(ViewManager, this),
                    IconValues.Schoolfish => new SchoolfishEntity(ViewManager, this),
                    IconValues.Spritefish => new SpritefishEntity(ViewManager, this),
                    IconValues.Mimrock => new MimrockEntity(ViewManager, this),
                    IconValues.Arachnut => new ArachnutEntity(ViewManager, this),
                    IconValues.Mushroom => new MushroomEntity(ViewManager, this),
                    IconValues.Slug => new SlugEntity(ViewManager, this),
                    IconValues.Shelley => new ShelleyEntity(ViewManager, this),
                    IconValues.Spindred => new SpindredEntity(ViewManager, this),
                    IconValues.Sparky => new SparkyEntity(ViewManager, this),
                    IconValues.ShikadiMine => new ShikadiMineEntity(ViewManager, this),
                    IconValues.RoboRed => new RoboRedEntity(ViewManager, this),
                    IconValues.Spirogrip => new SpirogripEntity(ViewManager, this),
                    IconValues.Shikadi => new ShikadiEntity(ViewManager, this),
                    IconValues.Shockshund => new ShockshundEntity(ViewManager, this),
                    IconValues.Sphereful => new SpherefulEntity(ViewManager, this),
                    IconValues.Korath => new KorathEntity(ViewManager, this),
                    IconValues.Ceilick => new CeilickEntity(ViewManager, this),
                    IconValues.Babobba => new BabobbaEntity(ViewManager, this),
                    IconValues.Fleex => new FleexEntity(ViewManager, this),
                    IconValues.Bobba => new BobbaEntity(ViewManager, this),
                    IconValues.Nospike => new NospikeEntity(ViewManager, this),
                    IconValues.Gik => new GikEntity(ViewManager, this),
                    IconValues.Orbatrix => new OrbatrixEntity(ViewManager, this),
                    IconValues.Bipship => new BipshipEntity(ViewManager, this),
                    IconValues.Flect => new FlectEntity(ViewManager, this),
                    IconValues.Blorb => new BlorbEntity(ViewManager, this),
                    _ => null,
                };

            // Scroll blocks and RemoveIfLevelComplete act whether or not an entity results:
            // vertical blocks go into ScrollBlocksX by x with y as the partial span, horizontal
            // ones the other way round, and a completed linked level switches the icon's tile at
            // load.
            if (value == IconValues.ScrollBlockVertical || value == IconValues.PartialScrollBlockVertical)
                ScrollBlocksX.Add(MakeScrollBlock(icon.Position.X * Tileset.TILE_SIZE, icon.Position.Y * Tileset.TILE_SIZE, value == IconValues.PartialScrollBlockVertical));
            else if (value == IconValues.ScrollBlockHorizontal || value == IconValues.PartialScrollBlockHorizontal)
                ScrollBlocksY.Add(MakeScrollBlock(icon.Position.Y * Tileset.TILE_SIZE, icon.Position.X * Tileset.TILE_SIZE, value == IconValues.PartialScrollBlockHorizontal));
            else if (value == IconValues.RemoveIfLevelComplete && link >= 0 && SaveData[link].Completed)
                SwitchTilesOfLink(icon.Position);

            if (entity == null)
                return;
            Point position = IconPixelPosition(icon.Position);
            // Items recorded as collected before the checkpoint are skipped; the match is on the
            // pixel position of the icon tile.
            if (entity is PointsEntity or GemEntity or KeycardEntity or LindseyEntity && _CollectedItems.Contains(position))
                return;
            // Lindsey keeps her spawn point, and RespawnFaceLeft is set when Keen starts to the
            // right of her.
            if (entity is LindseyEntity lindsey)
            {
                lindsey.OriginalPosition = position;
                lindsey.RespawnFaceLeft = _Keen.Position.X > position.X;
            }
            if (entity is BloogletEntity blooglet)
                blooglet.InitialPosition = position;
            // The listed types keep the position their constructor took; any other entity not
            // already at the internal icon point is placed by pixel position.
            if (internalPosition != entity.InternalPosition && entity is not (GoplatEntity or FallplatEntity or MineEntity or VoltefaceEntity or SlicestarPathEntity or SkypestEntity or BlueBirdEntity))
                entity.Position = position;
            entity.SetParent(RootEntity);

            // A hint icon floats 16 pixels above a level entrance when hints are on and the
            // criteria give a hint; the hint kind's name is passed to its idle behavior.
            if (entity is LevelWarpEntity && SaveData.EnableHints)
            {
                HintKind hint = LevelHintCriteria.GetLevelHintKind(icon.Link, SaveData, SaveData.GetCombinedData());
                if (hint != HintKind.None)
                {
                    DecorationEntity hintIcon = new(ViewManager, this, SpriteFilenames.HINT_ICON) { Position = position - new Point(0, 16) };
                    hintIcon.Behavior = new IdleBehavior(hintIcon, hint.ToString());
                    hintIcon.SetParent(RootEntity);
                }
            }
        }

        /// <summary>
        /// Up, right, down, left, matching the order of the dart and blast icons.
        /// </summary>
        private static readonly Point[] DIRECTIONS = [new(0, -1), new(1, 0), new(0, 1), new(-1, 0)];

        /// <summary>
        /// A full block has -1 cutoffs; a partial one spans from along to along + 15 pixels.
        /// </summary>
        private static ScrollBlock MakeScrollBlock(int coordinate, int along, bool partial) => new()
        {
            Coordinate = coordinate,
            CutoffLow = partial ? along : -1,
            CutoffHigh = partial ? along + 15 : -1,
        };

        /// <summary>
        /// Checks the tile directly above for a primary path arrow.
        /// </summary>
        private bool HasPathArrowAbove(Point tile) => IconsAt(tile - new Point(0, 1)).Any(DIRECTIONAL_ICONS.Contains);

        /// <summary>
        /// Returns the offset of the first paint icon on the tile, e.g. 0 for PaintBloogRed, or -1
        /// when the tile has none.
        /// </summary>
        private int GetPaintColor(Point tile)
        {
            foreach (IconValues value in IconsAt(tile))
                if (value >= IconValues.PaintBloogRed && value <= IconValues.PaintBloogGreen)
                    return value - IconValues.PaintBloogRed;
            return -1;
        }

        /// <summary>
        /// A door leads to the DoorExit that carries the same link; without one it leaves the level.
        /// </summary>
        private Point FindDoorExit(int link)
        {
            // The first DoorExit with the same link wins; with none, Point.Zero is returned, the
            // value BipDoor also uses.
            foreach (var icon in Level.Icons.Where(i => i.Value == IconValues.DoorExit))
                if (Level.GetLinkAtTile(icon.Position.X, icon.Position.Y) == link)
                    return IconInternalPosition(icon.Position);
            return Point.Zero;
        }

        /// <summary>
        /// On a map, an unlocked secret switches the tiles of its SecretAdd and SecretRemove icons.
        /// </summary>
        private void ApplyMapSecrets()
        {
            // Only links inside UnlockedSecretLevels count, and each such icon switches its tile
            // once per map load.
            foreach (var icon in Level.Icons.Where(i => i.Value is IconValues.SecretAdd or IconValues.SecretRemove).ToList())
            {
                int link = Level.GetLinkAtTile(icon.Position.X, icon.Position.Y);
                if (link >= 0 && link < SaveData.UnlockedSecretLevels.Length && SaveData.UnlockedSecretLevels[link])
                    SwitchTilesOfLink(icon.Position);
            }
            // All pending triggers are cleared on every map load, whether or not an icon used
            // them.
            Array.Clear(SaveData.SecretTriggerOnMapLoad);
        }

        /// <summary>
        /// Switches the tile at this position on every layer that has a successor, queues physics
        /// changes for the solidity map, and reports whether anything switched.
        /// </summary>
        private bool SwitchTilesOfLink(Point tile)
        {
            bool switched = false;
            for (int l = 0; l < Level.LAYER_COUNT; l++)
                if (Level.Layers[l].GetTileInfo(tile.X, tile.Y).SwitchNextTile != 0)
                {
                    Level.Layers[l].SwitchTile(tile.X, tile.Y);
                    if (l == Level.PHYSICS_LAYER)
                        NeedRegenerateSolidityMapTiles.Add(tile);
                    switched = true;
                }
            return switched;
        }

        #endregion

        #region Called by entities

        /// <summary>
        /// Matches icons by their own Link rather than the tile link, flips each linked conveyor,
        /// and records the switch for checkpoints; a switch that toggles twice is recorded twice,
        /// so the replay ends in the same state.
        /// </summary>
        public void ApplySwitch(int switchIndex)
        {
            bool changed = false;
            foreach (var icon in Level.Icons.Where(i => i.Link == switchIndex))
                changed |= SwitchTilesOfLink(icon.Position);
            foreach (var conveyor in RootEntity.Children.OfType<ConveyorEntity>().Where(c => c.SwitchIndex == switchIndex))
            {
                conveyor.Direction = -conveyor.Direction;
                changed = true;
            }
            // A repeat that changes nothing, such as a landing switch already switched, is not kept
            // for the checkpoint.
            if (changed || !_Switches.Contains(switchIndex))
                _Switches.Add(switchIndex);
        }

        /// <summary>
        /// Duplicates are kept, as the list is only searched with Contains.
        /// </summary>
        public void RegisterCollectedItem(Point position)
        {
            _CollectedItems.Add(position);
        }

        public bool CheckIfPositionCollected(Point position) => _CollectedItems.Contains(position);

        /// <summary>
        /// Out-of-range indices are ignored, but the rescue sound still plays.
        /// </summary>
        public void RescueGnosticene(int index)
        {
            if (index >= 0 && index < Gnosticenes.Length)
                Gnosticenes[index] = true;
            AudioManager.Sound.PlaySound(SoundFilenames.RESCUE_GNOSTICENE);
        }

        public void SaveSaveData() => ViewManager.SaveSaveData();

        /// <summary>
        /// Shows each entry of a textbank as a popup, one after another, then calls onFinished.
        /// </summary>
        public void StartPopupSequence(string textbank, Action? onFinished)
        {
            // The chain is built back to front: each popup's OnClose opens the next and the last
            // calls onFinished. For entries A and B, calling next shows A, closing A shows B and
            // closing B runs onFinished; an empty textbank runs onFinished at once.
            var entries = ViewManager.TextbankManager[textbank].Texts;
            Action next = onFinished ?? (() => { });
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                var entry = entries[i];
                // Copied per iteration because next is reassigned; a closure capturing next itself
                // would see the first popup and reopen it.
                Action after = next;
                next = () =>
                {
                    PopupView popup = new(ViewManager, Canvas) { Text = entry.Text, OnClose = after };
                    if (entry.Images.Count > 0)
                    {
                        popup.Graphic = entry.Images[0].Image;
                        popup.GraphicPosition = entry.Images[0].Position;
                    }
                    if (entry.Sound != "")
                        popup.OnFirstUpdate = () => AudioManager.Sound.PlaySound(entry.Sound);
                    ViewManager.AddViewToStack(popup);
                };
            }
            next();
        }

        /// <summary>
        /// The chosen world starts from its own start icon: LastMapPosition is cleared, and
        /// fromWarp keeps StartNewLevel from storing Keen's current map place.
        /// </summary>
        public void OpenSelectWorldMenu()
        {
            ViewManager.AddViewToStack(new SelectWorldView(ViewManager, Canvas)
            {
                OnConfirmOption = level =>
                {
                    SaveData.LastMapPosition = Point.Zero;
                    StartNewLevel(level, true, false);
                }
            });
        }

        /// <summary>
        /// Written to the slot at once, together with the current level.
        /// </summary>
        public void SetCheckpoint(Point internalPosition, bool faceLeft)
        {
            Checkpoint = MakeCheckpoint(internalPosition, faceLeft);
            _CheckpointUsed = true;
            SaveData.CurrentLevel = LevelIndex;
            SaveData.Checkpoint = Checkpoint;
            SaveSaveData();
        }

        /// <summary>
        /// Snapshot of Keen and the run; lists and arrays are copied into the checkpoint's own, so
        /// later play does not change it.
        /// </summary>
        private CheckpointData MakeCheckpoint(Point internalPosition, bool faceLeft)
        {
            CheckpointData checkpoint = new()
            {
                LevelIndex = LevelIndex,
                Keycards = _Keen.Keycards,
                Position = internalPosition,
                Direction = faceLeft ? -1 : 1,
                IsSwimming = _Keen.IsSwimming,
                Score = Score,
                Pogo = _Keen.HasPogo,
                Stunner = _Keen.StunnerAmmo >= 0,
                Wetsuit = _Keen.HasWetsuit,
                GrapplingHook = _Keen.HasGrapplingHook,
                RadarChip = _Keen.HasRadarChip,
            };
            checkpoint.CollectedItemPositions.AddRange(_CollectedItems);
            checkpoint.Switches.AddRange(_Switches);
            _Keen.Gems.CopyTo(checkpoint.Gems, 0);
            Gnosticenes.CopyTo(checkpoint.Gnosticenes, 0);
            Batteries.CopyTo(checkpoint.Batteries, 0);
            Fuses.CopyTo(checkpoint.Fuses, 0);
            return checkpoint;
        }

        /// <summary>
        /// Leaves for another level. fromWarp is set by the debug warp, which places Keen on the
        /// map itself; otherwise Keen's place on a map is kept for the return.
        /// </summary>
        public void StartNewLevel(int levelIndex, bool fromWarp, bool useCheckpoint)
        {
            // Ignored once a switch is under way; useCheckpoint passes this view's current
            // checkpoint to the loader.
            if (StartingNewLevel)
                return;
            StartingNewLevel = true;
            // Leaving a map by its own means stores Keen's place for the next visit.
            if (IsMap && !fromWarp)
                SaveData.LastMapPosition = _Keen.InternalPosition;
            SwitchToNewView(new LoadLevelView(ViewManager, Canvas, levelIndex, useCheckpoint ? Checkpoint : null, false));
        }

        /// <summary>
        /// Ignored on maps and when already completed; demo playback returns to the menu without
        /// touching the save.
        /// </summary>
        public void CompleteLevel()
        {
            if (_Completed || IsMap)
                return;
            _Completed = true;
            // A recording ends here, with the completing frame as its end.
            SaveRecordedDemo();
            if (_Demo != null)
            {
                SwitchToNewView(new MenuView(ViewManager));
                return;
            }

            LevelSaveData save = SaveData[LevelIndex];
            save.Completed = true;
            save.HighScore = Math.Max(save.HighScore, Score);
            // Perfect needs the run score to reach the ideal sum; a level without an ideal record
            // never earns it here.
            save.Perfect |= SaveData.IdealSaveData.TryGetValue(LevelIndex, out var ideal) && Score >= ideal.HighScore;
            save.NoCheckpoints |= !_CheckpointUsed;
            for (int i = 0; i < Gnosticenes.Length; i++)
                save.Gnosticenes[i] |= Gnosticenes[i];
            for (int i = 0; i < Batteries.Length; i++)
                save.Batteries[i] |= Batteries[i];
            for (int i = 0; i < Fuses.Length; i++)
                save.Fuses[i] |= Fuses[i];
            save.Pogo |= _Keen.HasPogo;
            // Any non-negative ammo count, 0 included, counts as owning the stunner.
            save.Stunner |= _Keen.StunnerAmmo >= 0;
            save.Wetsuit |= _Keen.HasWetsuit;
            save.GrapplingHook |= _Keen.HasGrapplingHook;
            save.RadarChip |= _Keen.HasRadarChip;
            save.HasMooned |= _Keen.HasMooned;
            AudioManager.Sound.PlaySound(_CheckpointUsed ? SoundFilenames.EXIT_LEVEL_CHECKPOINT_USED : SoundFilenames.EXIT_LEVEL);

            // The final level clears the slot's checkpoint before the ending.
            if (LevelIndex == Constants.FINAL_LEVEL)
            {
                SaveData.Checkpoint = null;
                SaveSaveData();
                SwitchToNewView(MakeEndingView());
                return;
            }
            // Returns to the level's own map if it names one, else to the new-game map.
            StartNewLevel(Level.SetMapLevel >= 0 ? Level.SetMapLevel : Constants.NEW_GAME_MAP_LEVEL, false, false);
        }

        /// <summary>
        /// The ending text, then the credits, then the summary screen.
        /// </summary>
        private BaseView MakeEndingView()
        {
            // Title music starts when the view is built, so it already plays during the fade-out
            // to it.
            AudioManager.Music.PlayMusic(PathConstants.TITLE_MUSIC);
            return new ScrollingTextView(ViewManager, PathConstants.ENDING_TEXT, PathConstants.ENDING_TEXT_BACKGROUND)
            {
                CreateNextViewFunction = () => new ScrollingTextView(ViewManager, PathConstants.CREDITS_TEXT, "")
                {
                    CreateNextViewFunction = () => new EndView(ViewManager),
                },
            };
        }

        #endregion

        #region Update and render

        /// <summary>
        /// Runs after MappedInput.Update, so the overrides replace this update's real input. Each
        /// listed change toggles a function: entries for one function at frames 10 and 25 give
        /// Pressed at 10, Held through 24 and Released at 25.
        /// </summary>
        protected override void UpdateCustomInputManagers()
        {
            if (_Demo == null)
                return;
            // A demo stores the frames where a key changes; every function is overridden so that
            // only the recording moves Keen.
            var changed = _Demo.GetChangedKeys(_Frame).ToList();
            Dictionary<KeyFunctions, ButtonStatus> states = [];
            foreach (KeyFunctions key in Enum.GetValues<KeyFunctions>())
            {
                bool wasDown = _DemoKeysDown.Contains(key);
                bool isDown = wasDown ^ changed.Contains(key);
                if (isDown)
                    _DemoKeysDown.Add(key);
                else
                    _DemoKeysDown.Remove(key);
                // Pressed on the frame it toggles on, Held while it stays down, Released on the
                // frame it toggles off, None otherwise.
                states[key] = isDown ? (wasDown ? ButtonStatus.Held : ButtonStatus.Pressed) : (wasDown ? ButtonStatus.Released : ButtonStatus.None);
            }
            ViewManager.MappedInput.SetOverrideStates(states);
        }

        /// <summary>
        /// Playback ends at EndFrame or on any keyboard press and returns to the menu.
        /// </summary>
        protected override void DoPreEntityUpdate()
        {
            if (_Demo != null)
            {
                if (_Frame >= _Demo.EndFrame || Enum.GetValues<Microsoft.Xna.Framework.Input.Keys>().Any(k => InputManager.Keyboard.GetKeyStatus(k) == ButtonStatus.Pressed))
                {
                    _Completed = true;
                    SwitchToNewView(new MenuView(ViewManager));
                }
            }
            else
            {
                // Recorded before cheats and menus, from the same statuses the entities will read.
                RecordDemoKeys();
                UpdateCheats();
                // Pause takes precedence; the minimap needs the radar chip and is not offered on
                // maps.
                if (MappedInput.GetStatus(KeyFunctions.Cancel) == ButtonStatus.Pressed)
                    OpenPauseMenu();
                else if (!IsMap && MappedInput.GetStatus(KeyFunctions.Minimap) == ButtonStatus.Pressed && _Keen.HasRadarChip)
                    ViewManager.AddViewToStack(new MinimapView(ViewManager, this, RootEntity));
            }
            // Increased last, so recording and playback both use the frame number before this
            // update's increment.
            _Frame++;
        }

        protected override void DoPostEntityUpdate()
        {
            // Only the queued tiles are regenerated, after the entities have switched them this
            // update.
            if (NeedRegenerateSolidityMapTiles.Count > 0)
            {
                SolidityMap.Regenerate(NeedRegenerateSolidityMapTiles, _QED);
                NeedRegenerateSolidityMapTiles.Clear();
            }

            // Suspension box: 32x32 above an entity's position, tested against the view grown by
            // 64 on each side. A view of (0, 0, 320, 200) becomes (-64, -64, 448, 328); an entity
            // at x 390 has a box from 374 and keeps running, one at x 420 starts at 404 and is
            // suspended.
            Rectangle active = ViewRectangle;
            active.Inflate(SUSPEND_MARGIN, SUSPEND_MARGIN);
            foreach (BaseEntity entity in RootEntity.Children)
                if (entity.SuspendWhenOutsideView && entity != _Keen)
                    entity.Suspended = !active.Intersects(new Rectangle(entity.Position - new Point(16, 32), new Point(32, 32)));

            // Fires once; outside maps a suspended Keen counts as failing the level.
            if (!IsMap && !_Failed && !_Completed && _Keen.Suspended)
            {
                _Failed = true;
                OpenFailMenu();
            }
        }

        protected override void DoPostEntityRender()
        {
            // Overlays drawn after the entities: the solidity view, the demo banner and the cheat
            // message.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp);
            if (Cheats.ShowSolidity)
                SolidityMap.Render(SpriteBatch, ViewRectangle, Graphics.Pixel);
            if (_Demo != null)
                SpriteBatch.Draw(Graphics.DemoGraphic, new Vector2((CanvasSize.X - Graphics.DemoGraphic.Width) / 2, 4), Color.White);
            if (_CheatMessageUpdates > 0)
            {
                // Counted down here, so the message lasts CHEAT_MESSAGE_UPDATES renders.
                _CheatMessageUpdates--;
                ViewManager.SmallFont.RenderSingleLine(SpriteBatch, _CheatMessage, new Point(CanvasSize.X / 2, CanvasSize.Y - 12), 0, -1, Palette.White);
            }
            SpriteBatch.End();
        }

        private void OpenPauseMenu()
        {
            // The flags passed say whether this is a map, whether a checkpoint exists and whether
            // the level differs from the new-game start level.
            PauseView pause = new(ViewManager, Canvas, IsMap, Checkpoint != null, LevelIndex != Constants.NEW_GAME_START_LEVEL);
            pause.OnConfirmOption = option =>
            {
                switch (option)
                {
                    case PauseView.OPTION_RESTART_CHECKPOINT:
                        Restart(true);
                        break;
                    case PauseView.OPTION_RESTART_LEVEL:
                        Restart(false);
                        break;
                    case PauseView.OPTION_EXIT_TO_MAP:
                        ExitToMap();
                        break;
                    case PauseView.OPTION_EXIT_TO_MENU:
                        // Setting StartingNewLevel blocks any StartNewLevel request during this
                        // fade-out.
                        SaveRecordedDemo();
                        StartingNewLevel = true;
                        SwitchToNewView(new MenuView(ViewManager));
                        break;
                }
            };
            ViewManager.AddViewToStack(pause);
        }

        private void OpenFailMenu()
        {
            bool hasCheckpoint = Checkpoint != null;
            FailLevelView fail = new(ViewManager, Canvas, Level.Name, hasCheckpoint);
            fail.OnConfirmOption = option =>
            {
                // Without a checkpoint the option indices are shifted up by one, so 0 becomes the
                // level restart and 1 the exit to the map.
                if (!hasCheckpoint)
                    option++;
                if (option == 0)
                    Restart(true);
                else if (option == 1)
                    Restart(false);
                else
                    ExitToMap();
            };
            ViewManager.AddViewToStack(fail);
        }

        /// <summary>
        /// Both restart paths write a recorded demo first.
        /// </summary>
        private void Restart(bool fromCheckpoint)
        {
            SaveRecordedDemo();
            StartNewLevel(LevelIndex, false, fromCheckpoint);
        }

        private void ExitToMap()
        {
            SaveRecordedDemo();
            StartNewLevel(Level.SetMapLevel >= 0 ? Level.SetMapLevel : Constants.NEW_GAME_MAP_LEVEL, false, false);
        }

        #endregion

        #region Cheats and demos

        private void UpdateCheats()
        {
            // A returned message shows for CHEAT_MESSAGE_UPDATES renders; each cheat flag below is
            // cleared before it acts, so it fires once per trigger.
            string message = Cheats.UpdateCheats(InputManager.Keyboard, AudioManager);
            if (!string.IsNullOrEmpty(message))
            {
                _CheatMessage = message;
                _CheatMessageUpdates = CHEAT_MESSAGE_UPDATES;
            }
            if (Cheats.EndLevel)
            {
                Cheats.EndLevel = false;
                CompleteLevel();
            }
            if (Cheats.CheckpointCheat)
            {
                Cheats.CheckpointCheat = false;
                if (!IsMap)
                    SetCheckpoint(_Keen.InternalPosition, _Keen.Direction < 0);
            }
            if (Cheats.ItemCheat)
            {
                Cheats.ItemCheat = false;
                _Keen.Keycards++;
                // Extra stunner ammo only if Keen already owns the stunner.
                if (_Keen.StunnerAmmo >= 0)
                    _Keen.StunnerAmmo += KeenEntity.INITIAL_STUNNER_AMMO;
            }
            if (Cheats.GemCheat)
            {
                Cheats.GemCheat = false;
                for (int i = 0; i < _Keen.Gems.Length; i++)
                    _Keen.Gems[i]++;
            }
            if (Cheats.ToolCheat)
            {
                Cheats.ToolCheat = false;
                _Keen.HasPogo = _Keen.HasWetsuit = _Keen.HasGrapplingHook = _Keen.HasRadarChip = true;
                _Keen.StunnerAmmo = Math.Max(_Keen.StunnerAmmo, KeenEntity.INITIAL_STUNNER_AMMO);
            }
            if (Cheats.SecretUnlock)
            {
                Cheats.SecretUnlock = false;
                // Unlocks every secret and marks each to trigger on the next map load.
                Array.Fill(SaveData.UnlockedSecretLevels, true);
                Array.Fill(SaveData.SecretTriggerOnMapLoad, true);
            }
            if (Cheats.StatsDump)
            {
                Cheats.StatsDump = false;
                StatsDump.Dump(Tileset);
            }
            if (Cheats.WarpCheat)
            {
                Cheats.WarpCheat = false;
                ViewManager.AddViewToStack(new LevelWarpView(ViewManager, this, Canvas));
            }
            if (Cheats.TileEditor)
            {
                Cheats.TileEditor = false;
                ViewManager.AddViewToStack(new TileEditView(ViewManager));
            }
        }

        /// <summary>
        /// Map dump mode: draws the tile layers whole, one pixel per pixel, into "level name.png" in
        /// the working directory.
        /// </summary>
        private void DumpMap()
        {
            using RenderTarget2D target = new(GraphicsDevice, Level.Width * Tileset.TileSize, Level.Height * Tileset.TileSize);
            // Called from the constructor; each tilemap renderer draws with the whole level as its
            // view rectangle, then the back buffer is restored.
            GraphicsDevice.SetRenderTarget(target);
            GraphicsDevice.Clear(Color.Transparent);
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp);
            foreach (TilemapRenderEntity renderer in RootEntity.Children.OfType<TilemapRenderEntity>())
                renderer.Render(SpriteBatch, target.Bounds);
            SpriteBatch.End();
            GraphicsDevice.SetRenderTarget(null);
            using FileStream stream = File.Create(Level.Name + ".png");
            target.SaveAsPng(stream, target.Width, target.Height);
        }

        /// <summary>
        /// Stores only the Pressed and Released edges, which playback toggles back into held
        /// states.
        /// </summary>
        private void RecordDemoKeys()
        {
            if (_RecordedDemo == null)
                return;
            foreach (KeyFunctions key in Enum.GetValues<KeyFunctions>())
            {
                ButtonStatus status = MappedInput.GetStatus(key);
                if (status == ButtonStatus.Pressed || status == ButtonStatus.Released)
                    _RecordedDemo.Keys.Add(new DemoKeyEntry(_Frame, key));
            }
        }

        /// <summary>
        /// Writes a recorded demo as the next numbered file in data/demo/.
        /// </summary>
        private void SaveRecordedDemo()
        {
            if (_RecordedDemo == null)
                return;
            _RecordedDemo.EndFrame = _Frame;
            // A two-digit prefix picks the first free number: with 00.txt and 01a.txt present, the
            // demo becomes 02.txt. The field is then nulled so the demo is written once.
            int number = 0;
            while (Directory.GetFiles(PathConstants.DEMO_FOLDER, $"{number:00}*.txt").Length > 0)
                number++;
            Files.DataItem item = new();
            _RecordedDemo.SaveToDataItem(item);
            Files.DataItemWriter.SaveToFile(Path.Combine(PathConstants.DEMO_FOLDER, $"{number:00}.txt"), item);
            _RecordedDemo = null;
        }

        #endregion
    }
}
