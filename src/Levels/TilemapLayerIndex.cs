namespace GalaxyReimagined.Levels;

/// <summary>
/// Indices into Level.Layers: 0 background, 1 physics, 2 foreground.
/// </summary>
internal enum TilemapLayerIndex
{
   Front = 2,
}
