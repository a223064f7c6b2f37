namespace GalaxyReimagined.Views;

/// <summary>
/// The type of scaling to use if the scaling options based on integer factors are enabled. If integer-factor scaling are not enabled, then this type does 
/// nothing.
/// </summary>
public enum CanvasScalingType
{
    /// <summary>
    /// Only scales the canvas to be an integer multiple of its size on each axis, but does not preserve the aspect ratio. Probably only makes sense if using an
    /// 8:5 renderer sizes.
    /// </summary>
    Stretch,
    /// <summary>
    /// Scales the renderer by an integer factor. Will also try to preserve the aspect ratio, so it will sometimes have
    /// fractional distortion on one of the axis.
    /// </summary>
    Proportional,
    /// <summary>
    /// Scales by an integer factor and adds black pixels on the sides until the aspect ratio is preserved.
    /// </summary>
    IntegerProportional,
}
