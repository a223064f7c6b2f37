namespace GalaxyReimagined.Sprites;

/// <summary>
/// Decides what an animation does after its last frame; the reverse modes play backwards before
/// stopping or looping again.
/// </summary>
public enum SpriteLoopBehavior
{
    /// <summary>
    /// Just stops and stays at the last frame.
    /// </summary>
    StopOnFinalFrame,
    /// <summary>
    /// Just stops and stays at the first frame.
    /// </summary>
    StopOnFirstFrame,
    /// <summary>
    /// Plays the animation in reverse until reaching the beginning, then stops.
    /// </summary>
    ReverseAndStop,
    /// <summary>
    /// Starts the animation again at the first frame after the animation ends.
    /// </summary>
    Loop,
    /// <summary>
    /// Plays the animation in reverse until reaching the beginning, then goes back to playing the animation normally in the same way.
    /// </summary>
    ReverseAndLoop
}
