namespace GalaxyReimagined.Views;

/// <summary>
/// The type of screen smoothing applied when rendered to the screen
/// </summary>
internal enum ScreenSmoothing
{
    /// <summary>
    /// There is no smoothing applied, pixel-perfect output.
    /// </summary>
    None,
    /// <summary>
    /// Linear smoothing is applied to the render target surface.
    /// </summary>
    Linear,
    /// <summary>
    /// The render target is enlarged using anisotropic filtering.
    /// </summary>
    Anisotropic,
}
