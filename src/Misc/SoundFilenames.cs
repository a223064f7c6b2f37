/*
 * Maps each named game sound to a relative .ogg path under one shared folder prefix. All entries
 * are compile-time constant strings, so they need no initialization and can be used anywhere a
 * constant is allowed, such as switch case labels or attribute arguments. The class holds no state
 * and has no methods; code that plays a sound passes one of these paths to its audio loading.
 * Several constants resolve to the same file, so editing a file name here affects only the
 * constant it is written in, while editing the prefix affects every entry.
 */
namespace GalaxyReimagined.Misc;

/// <summary>
/// Paths to Keen sound files. These are all paths that are relative to the executable running directory.
/// </summary>
static class SoundFilenames
{
    /// <summary>
    /// Ends in a slash because every entry below appends a bare file name to it; without the slash,
    /// KEEN_STEP_1 would become data/soundstep1.ogg. .NET file APIs accept the forward slash as a
    /// separator on Windows as well as on Unix-like systems.
    /// </summary>
    public const string SOUND_FOLDER = "data/sound/";

    /// <summary>
    /// The two step sounds are separate constants naming separate files; nothing in this class
    /// alternates or chooses between them.
    /// </summary>
    public const string KEEN_STEP_1 = SOUND_FOLDER + "step1.ogg";
    public const string KEEN_STEP_2 = SOUND_FOLDER + "step2.ogg";
    public const string KEEN_JUMP = SOUND_FOLDER + "jump.ogg";
    public const string KEEN_FALL = SOUND_FOLDER + "fall.ogg";
    public const string KEEN_LAND = SOUND_FOLDER + "land.ogg";
    public const string KEEN_HIT_HEAD = SOUND_FOLDER + "hit_head.ogg";
    public const string KEEN_POGO_BOUNCE = SOUND_FOLDER + "pogo.ogg";
    public const string KEEN_THROW_HOOK = SOUND_FOLDER + "throw_hook.ogg";
    public const string KEEN_SHOOT = SOUND_FOLDER + "shoot.ogg";
    /// <summary>
    /// Shares click.ogg with PUSH_SWITCH and HOOK_CATCH, so the three strings are equal. To change
    /// the sound for only one of them, give that constant its own file name; replacing click.ogg on
    /// disk changes all three.
    /// </summary>
    public const string KEEN_SHOOT_NO_AMMO = SOUND_FOLDER + "click.ogg";
    public const string KEEN_TAKE_HIT = SOUND_FOLDER + "take_hit.ogg";
    public const string KEEN_DEATH = SOUND_FOLDER + "death.ogg";
    public const string KEEN_SWIM_BUBBLE = SOUND_FOLDER + "bubbles.ogg";

    public const string PUSH_SWITCH = SOUND_FOLDER + "click.ogg";
    public const string SWITCH_FAIL = SOUND_FOLDER + "fail.ogg";

    public const string SHOT_HIT = SOUND_FOLDER + "shot_hit.ogg";
    
    public const string HOOK_CATCH = SOUND_FOLDER + "click.ogg";
    
    /// <summary>
    /// File names do not always echo the constant names: ENEMY_BOUNCE_HIGH uses enemy_bounce.ogg
    /// with no suffix, and MIMROCK_HIT_HEAD uses mimrock_hit.ogg, so search by the string value
    /// when looking for a file.
    /// </summary>
    public const string ENEMY_BOUNCE_HIGH = SOUND_FOLDER + "enemy_bounce.ogg";
    public const string ENEMY_BOUNCE_LOW = SOUND_FOLDER + "enemy_bounce_low.ogg";
    public const string SLUG_SLIME = SOUND_FOLDER + "slug_slime.ogg";
    public const string LICK_FLAME = SOUND_FOLDER + "lick_flame.ogg";
    public const string WORMOUTH_BITE = SOUND_FOLDER + "wormouth_bite.ogg";
    public const string SKYPEST_SQUISH = SOUND_FOLDER + "skypest_squish.ogg";
    public const string MIMROCK_HIT_HEAD = SOUND_FOLDER + "mimrock_hit.ogg";
    public const string BERKELOID_THROW_FLAME = SOUND_FOLDER + "berkeloid_flame.ogg";
    public const string CLOUD_LIGHTNING = SOUND_FOLDER + "lightning.ogg";
    public const string DOPEFISH_BURP = SOUND_FOLDER + "dopefish_burp.ogg";
    public const string SPRITEFISH_SHOOT = SOUND_FOLDER + "spritefish_shoot.ogg";
    /// <summary>
    /// MINE_EXPLODE and SHIKADI_MINE_EXPLODE point at two different files, as do SHOT_HIT and
    /// ROBO_RED_SHOT_HIT.
    /// </summary>
    public const string MINE_EXPLODE = SOUND_FOLDER + "mine_explode.ogg";
    public const string BLOOGLET_DROP_ITEM = SOUND_FOLDER + "blooglet_item.ogg";
    public const string BLOOGUARD_HIT = SOUND_FOLDER + "blooguard_hit.ogg";
    public const string CEILICK_ATTACK = SOUND_FOLDER + "ceilick_attack.ogg";
    public const string CEILICK_LAUGH = SOUND_FOLDER + "ceilick_laugh.ogg";
    public const string BOBBA_JUMP = SOUND_FOLDER + "bobba_jump.ogg";
    public const string BOBBA_LAND = SOUND_FOLDER + "bobba_land.ogg";
    public const string BOBBA_SHOOT = SOUND_FOLDER + "bobba_shoot.ogg";
    public const string BLORB_BOUNCE = SOUND_FOLDER + "blorb_bounce.ogg";
    public const string ORBATRIX_BOUNCE = SOUND_FOLDER + "orbatrix_bounce.ogg";
    public const string GIK_JUMP = SOUND_FOLDER + "gik_jump.ogg";
    public const string BIPSHIP_CRASH = SOUND_FOLDER + "bipship_crash.ogg";
    public const string SPARKY_SPRINT = SOUND_FOLDER + "sparky_sprint.ogg";
    public const string SPINDRED_BOUNCE = SOUND_FOLDER + "spindred_bounce.ogg";
    public const string SLICESTAR_BOUNCE = SOUND_FOLDER + "slicestar_bounce.ogg";
    public const string SHIKADI_MINE_EXPLODE = SOUND_FOLDER + "shikadi_mine_explode.ogg";
    public const string SPIROGRIP_MOVE = SOUND_FOLDER + "spirogrip_move.ogg";
    public const string SPIROGRIP_HIT_WALL = SOUND_FOLDER + "spirogrip_hit_wall.ogg";
    public const string ROBO_RED_SHOOT = SOUND_FOLDER + "robo_red_shoot.ogg";
    public const string ROBO_RED_SHOT_HIT = SOUND_FOLDER + "robo_red_shot_hit.ogg";
    public const string SHIKADI_SPARK = SOUND_FOLDER + "shikadi_spark.ogg";
    public const string SPHEREFUL_BOUNCE_FLOOR = SOUND_FOLDER + "sphereful_bounce_floor.ogg";
    public const string SPHEREFUL_BOUNCE_OTHER = SOUND_FOLDER + "sphereful_bounce_other.ogg";
    public const string SHELLEY_EXPLODE = SOUND_FOLDER + "shelley_explode.ogg";
    public const string SHOCKSHUND_BARK = SOUND_FOLDER + "shockshund_bark.ogg";
    public const string AMPTON_WALK_1 = SOUND_FOLDER + "ampton_walk1.ogg";
    public const string AMPTON_WALK_2 = SOUND_FOLDER + "ampton_walk2.ogg";
    public const string SHIKADI_MASTER_DAMAGE = SOUND_FOLDER + "shikadi_master_damage.ogg";
    public const string SHIKADI_MASTER_ATTACK = SOUND_FOLDER + "shikadi_master_attack.ogg";
    public const string SHIKADI_MASTER_TELEPORT = SOUND_FOLDER + "shikadi_master_teleport.ogg";


    /// <summary>
    /// The value is dart_shooter.ogg, not dart_shot.ogg.
    /// </summary>
    public const string DART_SHOT = SOUND_FOLDER + "dart_shooter.ogg";
    public const string ENEMY_SHOOT = SOUND_FOLDER + "enemy_shoot.ogg";

    /// <summary>
    /// The constant has a generic name, but its file is berkeloid_flame_land.ogg, in the same
    /// berkeloid_flame family as BERKELOID_THROW_FLAME.
    /// </summary>
    public const string FIREBALL_LAND = SOUND_FOLDER + "berkeloid_flame_land.ogg";

    public const string ENTER_LEVEL = SOUND_FOLDER + "enter_level.ogg";
    public const string EXIT_LEVEL = SOUND_FOLDER + "exit_level.ogg";
    /// <summary>
    /// Uses exit_level_alt.ogg, which is a separate file from the one EXIT_LEVEL uses.
    /// </summary>
    public const string EXIT_LEVEL_CHECKPOINT_USED = SOUND_FOLDER + "exit_level_alt.ogg";
    public const string RESCUE_GNOSTICENE = SOUND_FOLDER + "gnosticene.ogg";

    public const string MAP_TELEPORTER = SOUND_FOLDER + "teleporter.ogg";
    public const string MAP_ELEVATOR = SOUND_FOLDER + "elevator.ogg";

    public const string COLLECT_POINTS = SOUND_FOLDER + "points.ogg";
    public const string COLLECT_GEM = SOUND_FOLDER + "gem.ogg";
    public const string COLLECT_AMMO = SOUND_FOLDER + "stunner_ammo.ogg";

    /// <summary>
    /// PLACE_GEM and DOOR_OPEN both evaluate to data/sound/door_open.ogg. To give either one a
    /// different sound, change its own file name, because replacing door_open.ogg on disk changes
    /// both.
    /// </summary>
    public const string PLACE_GEM = SOUND_FOLDER + "door_open.ogg";

    public const string COLLECT_ONE_UP = SOUND_FOLDER + "1up.ogg";
    public const string COLLECT_ITEM = SOUND_FOLDER + "important_item.ogg";
    public const string DOOR_OPEN = SOUND_FOLDER + "door_open.ogg";

    public const string FUSE_BREAK = SOUND_FOLDER + "fuse_break.ogg";
    public const string TIMER_ALARM = SOUND_FOLDER + "timer_alarm.ogg";
}
