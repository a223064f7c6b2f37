/*
 * Names hitbox sides, corners and side points for edge checks.
 */
namespace GalaxyReimagined.Entities;

public enum EntityHitboxEdge
{
   Left,
   Top,
   Right,
   Bottom,
   TopLeft,
   TopRight,
   BottomRight,
   BottomLeft,
   LeftPoint,
   TopPoint,
   RightPoint,
   BottomPoint,
}
