/*
 * Maps each named sprite, item, effect and map object to a relative .txt path under one folder
 * prefix, all as compile-time constant strings. The values name text files, not image files, and
 * this class neither opens nor checks them. The class has no state or methods; callers pass a
 * constant to their sprite loading code. Unlike the sound paths, every constant here names a
 * different file. Three entries contain a literal #COLOR# token in place of part of the name.
 */
namespace GalaxyReimagined.Misc;

/// <summary>
/// Paths to Keen sprite files. These are all paths that are relative to the executable running directory.
/// </summary>
static class SpriteFilenames
{
    /// <summary>
    /// Ends in a slash so entries can append bare file names; for example, KEEN_SPRITE evaluates to
    /// data/sprites/keen.txt. This folder differs from SoundFilenames.SOUND_FOLDER, so base names
    /// used in both classes, such as shikadi_spark, do not clash.
    /// </summary>
    public const string SPRITE_PATH = "data/sprites/";

    /// <summary>
    /// Three distinct files share the keen prefix, and only keen.txt is KEEN_SPRITE, so a search
    /// for keen matches all three.
    /// </summary>
    public const string KEEN_COUNTDOWN = SPRITE_PATH + "keen_countdown.txt";
    public const string KEEN_SPRITE = SPRITE_PATH + "keen.txt";
    public const string KEEN_MAP_SPRITE = SPRITE_PATH + "keen_map.txt";

    public const string SHOT_SPRITE = SPRITE_PATH + "shot.txt";
    /// <summary>
    /// GRAPPLING_HOOK_SPRITE (grappling_hook.txt) and ITEM_GRAPPLING_HOOK (grappling_hook_item.txt)
    /// name two separate files.
    /// </summary>
    public const string GRAPPLING_HOOK_SPRITE = SPRITE_PATH + "grappling_hook.txt";
    public const string STUN_STARS_SPRITE = SPRITE_PATH + "stun_stars.txt";
    public const string LINDSEY_SPRITE = SPRITE_PATH + "lindsey.txt";
    public const string GNOSTICENE_SPRITE = SPRITE_PATH + "gnosticene.txt";

    public const string BOUNDER_SPRITE = SPRITE_PATH + "bounder.txt";

    public const string SLUG_SPRITE = SPRITE_PATH + "slug.txt";
    public const string LICK_SPRITE = SPRITE_PATH + "lick.txt";
    public const string MUSHROOM_SPRITE = SPRITE_PATH + "mushroom.txt";
    public const string WORMOUTH_SPRITE = SPRITE_PATH + "wormouth.txt";
    public const string ARACHNUT_SPRITE = SPRITE_PATH + "arachnut.txt";
    public const string SKYPEST_SPRITE = SPRITE_PATH + "skypest.txt";
    public const string MIMROCK_SPRITE = SPRITE_PATH + "mimrock.txt";
    public const string BERKELOID_SPRITE = SPRITE_PATH + "berkeloid.txt";
    /// <summary>
    /// File names differ from the constant names here: BLUE_BIRD_SPRITE is bird.txt and
    /// BIRD_EGG_SPRITE is egg.txt, while EGG_PARTICLES is the separate file egg_particles.txt.
    /// </summary>
    public const string BLUE_BIRD_SPRITE = SPRITE_PATH + "bird.txt";
    public const string BIRD_EGG_SPRITE = SPRITE_PATH + "egg.txt";
    public const string THUNDERCLOUD_SPRITE = SPRITE_PATH + "thundercloud.txt";

    public const string INCHWORM_SPRITE = SPRITE_PATH + "inchworm.txt";

    public const string SCHOOLFISH_SPRITE = SPRITE_PATH + "schoolfish.txt";
    public const string SPRITEFISH_SPRITE = SPRITE_PATH + "spritefish.txt";
    public const string MINE_SPRITE = SPRITE_PATH + "mine.txt";
    public const string DOPEFISH_SPRITE = SPRITE_PATH + "dopefish.txt";

    /// <summary>
    /// These three values keep the literal token #COLOR# between the base name and the extension.
    /// As written, BLOOG_SPRITE is data/sprites/bloog_#COLOR#.txt; replacing the exact text #COLOR#
    /// with X gives data/sprites/bloog_X.txt. Any replacement must match #COLOR# exactly, including
    /// the # characters and case.
    /// </summary>
    public const string BLOOG_SPRITE = SPRITE_PATH + "bloog_#COLOR#.txt";
    public const string BLOOGLET_SPRITE = SPRITE_PATH + "blooglet_#COLOR#.txt";
    public const string BLOOGUARD_SPRITE = SPRITE_PATH + "blooguard_#COLOR#.txt";
    public const string BABOBBA_SPRITE = SPRITE_PATH + "babobba.txt";
    public const string BOBBA_SPRITE = SPRITE_PATH + "bobba.txt";
    public const string CEILICK_SPRITE = SPRITE_PATH + "ceilick.txt";
    public const string FLECT_SPRITE = SPRITE_PATH + "flect.txt";
    public const string BLORB_SPRITE = SPRITE_PATH + "blorb.txt";
    public const string FLEEX_SPRITE = SPRITE_PATH + "fleex.txt";
    public const string BIP_SPRITE = SPRITE_PATH + "bip.txt";
    public const string BIPSHIP_SPRITE = SPRITE_PATH + "bipship.txt";
    public const string GIK_SPRITE = SPRITE_PATH + "gik.txt";
    public const string NOSPIKE_SPRITE = SPRITE_PATH + "nospike.txt";
    public const string ORBATRIX_SPRITE = SPRITE_PATH + "orbatrix.txt";
    public const string SPARKY_SPRITE = SPRITE_PATH + "sparky.txt";
    public const string LITTLE_AMPTON_SPRITE = SPRITE_PATH + "little_ampton.txt";
    public const string SLICESTAR_SPRITE = SPRITE_PATH + "slicestar.txt";
    public const string VOLTEFACE_SPRITE = SPRITE_PATH + "volteface.txt";
    public const string ROBO_RED_SPRITE = SPRITE_PATH + "robo_red.txt";
    public const string SPINDRED_SPRITE = SPRITE_PATH + "spindred.txt";
    public const string SPHEREFUL_SPRITE = SPRITE_PATH + "sphereful.txt";
    public const string SHIKADI_MINE_SPRITE = SPRITE_PATH + "shikadi_mine.txt";
    public const string SHELLEY_SPRITE = SPRITE_PATH + "shelley.txt";
    public const string SPIROGRIP_SPRITE = SPRITE_PATH + "spirogrip.txt";
    public const string SHOCKSHUND_SPRITE = SPRITE_PATH + "shockshund.txt";
    public const string SHIKADI_SPRITE = SPRITE_PATH + "shikadi.txt";
    public const string SHIKADI_MASTER_SPRITE = SPRITE_PATH + "shikadi_master.txt";
    public const string KORATH_SPRITE = SPRITE_PATH + "korath.txt";
    public const string DART_SPRITE = SPRITE_PATH + "dart.txt";

    public const string PLASMA_SHOT_SPRITE = SPRITE_PATH + "plasma_shot.txt";
    public const string SPRITEFISH_SHOT_SPRITE = SPRITE_PATH + "spritefish_shot.txt";
    public const string SLUG_SLIME_SPRITE = SPRITE_PATH + "slug_slime.txt";
    public const string THUNDERBOLT_SPRITE = SPRITE_PATH + "thunderbolt.txt";
    public const string FIREBALL_SPRITE = SPRITE_PATH + "fireball.txt";
    /// <summary>
    /// The name is plural but the file is bubble.txt; compare the sound KEEN_SWIM_BUBBLE, whose
    /// file is bubbles.ogg.
    /// </summary>
    public const string BUBBLES = SPRITE_PATH + "bubble.txt";

    // Fragments
    public const string EGG_PARTICLES = SPRITE_PATH + "egg_particles.txt";
    /// <summary>
    /// BABOBBA_FIREBALL_SPRITE and BOBBA_FIREBALL_SPRITE are separate files, and both differ from
    /// FIREBALL_SPRITE above.
    /// </summary>
    public const string BABOBBA_FIREBALL_SPRITE = SPRITE_PATH + "babobba_fireball.txt";
    public const string BOBBA_FIREBALL_SPRITE = SPRITE_PATH + "bobba_fireball.txt";
    public const string BIPSHIP_LASER_SPRITE = SPRITE_PATH + "bipship_laser.txt";
    public const string NOSPIKE_QUESTIONMARK_SPRITE = SPRITE_PATH + "nospike_questionmark.txt";
    public const string ROBO_RED_SHOT_SPRITE = SPRITE_PATH + "robo_red_shot.txt";
    public const string SHIKADI_MINE_SHRAPNEL_SPRITE = SPRITE_PATH + "shikadi_mine_shrapnel.txt";
    public const string SHELLEY_REMAINS_SPRITE = SPRITE_PATH + "shelley_remains.txt";
    public const string SHOCKSHUND_SPARK_SPRITE = SPRITE_PATH + "shockshund_spark.txt";
    public const string SHIKADI_SPARK_SPRITE = SPRITE_PATH + "shikadi_spark.txt";
    public const string SHIKADI_MASTER_PROJECTILES_SPRITE = SPRITE_PATH + "shikadi_master_projectiles.txt";
    /// <summary>
    /// Each goplat color has its own file, and grey and yellow each have one more file for flames
    /// and for the pilot, giving six goplat paths in all.
    /// </summary>
    public const string GOPLAT_GREY_SPRITE = SPRITE_PATH + "goplat_grey.txt";
    public const string GOPLAT_RED_SPRITE = SPRITE_PATH + "goplat_red.txt";
    public const string GOPLAT_PINK_SPRITE = SPRITE_PATH + "goplat_pink.txt";
    public const string GOPLAT_YELLOW_SPRITE = SPRITE_PATH + "goplat_yellow.txt";
    public const string GOPLAT_GREY_FLAMES_SPRITE = SPRITE_PATH + "goplat_grey_flames.txt";
    public const string GOPLAT_YELLOW_PILOT_SPRITE = SPRITE_PATH + "goplat_yellow_pilot.txt";
    /// <summary>
    /// Several constants from here on drop the _SPRITE suffix but still resolve into the same
    /// folder. Item and collected forms are paired as separate files, such as GEMS and
    /// GEMS_COLLECTED.
    /// </summary>
    public const string POINT_ITEMS = SPRITE_PATH + "point_items.txt";
    public const string POINTS_COLLECTED = SPRITE_PATH + "points_collected.txt";
    public const string GEMS = SPRITE_PATH + "gems.txt";
    public const string GEMS_COLLECTED = SPRITE_PATH + "gems_collected.txt";
    public const string GEM_HOLDER = SPRITE_PATH + "gem_holder.txt";
    public const string KEYCARD = SPRITE_PATH + "keycard.txt";
    public const string KEYCARD_COLLECTED = SPRITE_PATH + "keycard_collected.txt";
    /// <summary>
    /// The file name starts with a digit, 1up.txt, although the constant spells it ONE_UP.
    /// </summary>
    public const string ONE_UP = SPRITE_PATH + "1up.txt";
    public const string ONE_UP_COLLECTED = SPRITE_PATH + "1up_collected.txt";
    /// <summary>
    /// LEVEL_COMPLETE_FLAG's file is level_flag.txt, TELEPORTER_MAT_SPRITE's is teleport_mat.txt,
    /// and QED_TIMER_SPRITE's is just timer.txt.
    /// </summary>
    public const string LEVEL_COMPLETE_FLAG = SPRITE_PATH + "level_flag.txt";
    public const string PUFF_SPRITE = SPRITE_PATH + "puff.txt";
    public const string TELEPORTER_MAT_SPRITE = SPRITE_PATH + "teleport_mat.txt";
    public const string BIP_LIGHT_SPRITE = SPRITE_PATH + "bip_light.txt";
    public const string FUSE_SPRITE = SPRITE_PATH + "fuse.txt";
    public const string QED_SPRITE = SPRITE_PATH + "qed.txt";
    public const string QED_TIMER_SPRITE = SPRITE_PATH + "timer.txt";

    /// <summary>
    /// The ITEM_ prefix exists only in the constant names; the files carry no such prefix, so
    /// ITEM_POGO is pogo.txt.
    /// </summary>
    public const string ITEM_BATTERY = SPRITE_PATH + "battery.txt";
    public const string ITEM_POGO = SPRITE_PATH + "pogo.txt";
    public const string ITEM_STUNNER = SPRITE_PATH + "stunner.txt";
    public const string ITEM_WETSUIT = SPRITE_PATH + "wetsuit.txt";
    public const string ITEM_GRAPPLING_HOOK = SPRITE_PATH + "grappling_hook_item.txt";
    public const string ITEM_RADAR_CHIP = SPRITE_PATH + "radar_chip.txt";

    /// <summary>
    /// GIANT_FOOT and GIANT_FOOT_MAP are foot.txt and foot_map.txt. BOSS_HEALTH_BAR_SPRITE's file
    /// is shikadi_master_health_bar.txt, and HINT_ICON's is the plural hint_icons.txt.
    /// </summary>
    public const string GIANT_FOOT = SPRITE_PATH + "foot.txt";
    public const string GIANT_FOOT_MAP = SPRITE_PATH + "foot_map.txt";
    public const string BOSS_HEALTH_BAR_SPRITE = SPRITE_PATH + "shikadi_master_health_bar.txt";
    public const string HINT_ICON = SPRITE_PATH + "hint_icons.txt";

}
