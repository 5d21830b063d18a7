/*
 * Builds the clip state for a GUI element from a rectangle or an SdShape placed through the
 * current GuiTransform. Each factory either replaces the parent clip when overrideClip is set, or
 * clips the new transformed rect to the parent's ClipRect. For shapes, that second path also
 * intersects the new shape with the parent's shape. Equality compares ClipShape by pointer
 * address, not by shape contents, and the object-based Equals throws.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoNia.Internal;
using System.Numerics;

namespace RalnoNia;

public struct GuiClipArea : IEquatable<GuiClipArea>
{
    public PgRect ClipRect;
    public PgRect RawClipRect;
    public PgRect InverseClipRect;

    public unsafe SdShapeData* ClipShape;
    public System.Numerics.Matrix4x4 Transform;

    /// <summary>
    /// The bounding rect comes from the shape's size approximation around position. Both paths
    /// transform the shape into screen space before storing it as a pointer.
    /// </summary>
    public static unsafe GuiClipArea FromShape(System.Numerics.Vector2 position,  SdShape shape, GuiTransform transform, GuiClipArea currentClipArea, bool overrideClip)
    {
      var size = shape.ComputeFullSizeApproximation(default);
      var rect = PgRect.FromCenterPoint(position, size);
      
      // The override path ignores currentClipArea entirely. It also keeps the untransformed rect
      // in RawClipRect, whereas the narrowing path below stores the transformed, parent-clipped
      // rect there.
      if (overrideClip) return new GuiClipArea()
      {
        ClipShape = (SdShapeData*)((shape + position) * transform.Transform),
        Transform = transform.Transform,
        ClipRect = rect * transform.Transform,
        InverseClipRect = rect * transform.TransformInverse,
        RawClipRect = rect,
      };
        
      
      var transformedRect = rect * transform.Transform;
      transformedRect = PgRectExtensions.ClipTo(currentClipArea.ClipRect, in transformedRect);

      var clipShapePtr =(SdShapeData*)((shape + position) * transform.Transform);
       
      // With no parent shape the new shape stands alone; otherwise the intersection of parent and
      // child replaces it.
      if (currentClipArea.ClipShape != null)
      {
         var parentClipShape  = new SdShape(currentClipArea.ClipShape);
         clipShapePtr = (SdShapeData*)parentClipShape.Intersect(  new SdShape(clipShapePtr));
      }
      
       return new GuiClipArea()
       {
         ClipShape = clipShapePtr,
         Transform = transform.Transform,
         ClipRect = transformedRect,
         InverseClipRect = transformedRect * transform.TransformInverse,
         RawClipRect = transformedRect,
       };
    }
    
    public static unsafe GuiClipArea FromRect(PgRect rawClipRect, GuiTransform transform, GuiClipArea currentClipArea, bool overrideClip)
    {
      // Overriding drops any parent ClipShape, so a rect clip set this way removes shape clipping.
      if (overrideClip) return new GuiClipArea()
      {
        ClipShape = null,
        Transform = transform.Transform,
        ClipRect = rawClipRect * transform.Transform,
        InverseClipRect = rawClipRect * transform.TransformInverse,
        RawClipRect = rawClipRect,
      };
        
      var transformedRect = rawClipRect * transform.Transform;
      transformedRect = PgRectExtensions.ClipTo(currentClipArea.ClipRect,  in transformedRect);

       // Without override the parent's ClipShape pointer is carried over unchanged, so shape
       // clipping still applies inside the narrower rect.
       return new GuiClipArea()
       {
         ClipShape = currentClipArea.ClipShape,
         Transform = transform.Transform,
         InverseClipRect = transformedRect * transform.TransformInverse,
         ClipRect = transformedRect,
         RawClipRect = transformedRect,
       };
    }
    
    public unsafe GuiClipArea(PgRect rect)
    {
      ClipRect = rect;
      RawClipRect = rect;
      InverseClipRect = rect;
      ClipShape = null;
      Transform = default;
    }

    /// <summary>
    /// RawClipRect and InverseClipRect are not compared, so clips differing only there count as
    /// equal.
    /// </summary>
    public unsafe bool Equals(GuiClipArea other)
    {
      return ClipShape == other.ClipShape && ClipRect == other.ClipRect &&
        Transform == other.Transform ;
    }

    /// <summary>
    /// The hash uses a subset of the fields compared in Equals (Transform is left out), so equal
    /// values always hash alike.
    /// </summary>
    public override unsafe int GetHashCode()
    {
      return HashCode.Combine(ClipRect, (IntPtr)ClipShape); 
    }

    public static bool operator == (GuiClipArea left, GuiClipArea right)
    { return left.Equals(right); }
    public static bool operator != (GuiClipArea left, GuiClipArea right)
    { return !(left == right); }
    /// <summary>
    /// Compare through the typed Equals or ==, because any comparison that goes through object
    /// throws here.
    /// </summary>
    public override bool Equals([NotNullWhen(true)] object obj)
    { throw new Exception("Don't do this"); }
    
    public override string ToString() => $"{ClipRect}"; 
  }
