/*
 * Holds a screen clip as a rectangle plus a shape and its position, compares two clips field by
 * field, and treats zero or negative width or height as clipping everything.
 */
using System.Numerics;

namespace RalnoNia;
  public struct ClipArea
  {
    public const int Size = 4*8;
    
    public PgRect ScreenClipRect;
    public SdShape ScreenClipShape;
    public Vector2 ScreenClipShapePosition;

    public bool StructuralEquals(ClipArea other)
    {
      return ScreenClipRect == other.ScreenClipRect &&
        ScreenClipShapePosition == other.ScreenClipShapePosition &&
        ScreenClipShape.StructuralEquals(other.ScreenClipShape);
    }
    
    public bool IsCompletelyClipped()
    {
      return ScreenClipRect.Width <= 0 || ScreenClipRect.Height <= 0; 
    }
  }
