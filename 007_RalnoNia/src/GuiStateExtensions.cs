using RalnoNia.Animation;
using System.Numerics;
using RalnoNia.Internal;

namespace RalnoNia;


  // Setters for state properties.
  public static partial class GuiStateExtensions
  {
    // the color that every piece of GUI geometry is multiplied by when it is rendered - the UI-context approximation of CSS `opacity`, and the value that `gui.SetOpacity(a)` edits
    public static void SetBlendColor(this Gui gui, in PgColor value)
    {
      // An unchanged colour returns early. That skips both the dirty flag and the mesh update.
      if (gui.State.BlendColor == value)
        return;
      gui.State.BlendColor = value;
      // The snapshot flag and the current mesh are both updated, so geometry emitted after this
      // call uses the new colour.
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.BlendColor;
      gui.CurrentUiMesh.SetBlendColor(value);
    }
    
    // a 0 - 1 factor for how strongly text baselines are snapped to whole screen-pixel rows
    public static void SetSnapTextBaseline(this Gui gui, float value)
    {
      var fhc = gui.State.TextFontHintingConfig;
      // Out-of-range input is clamped: 1.5 becomes 1 and -0.2 becomes 0. The whole config is
      // copied, edited and set back, so the other snap factor is kept.
      fhc.SnapBaselineT = PgMath.Clamp(value, 0, 1);
      gui.SetFontHinting(fhc);
    }
    
    // a 0 - 1 factor for how strongly lowercase x-heights are snapped to whole screen-pixel rows
    public static void SetSnapTextXHeight(this Gui gui, float value)
    {
      var fhc = gui.State.TextFontHintingConfig;
      // Clamped to 0 - 1 like the baseline factor, and the baseline factor is kept.
      fhc.SnapXHeightT = PgMath.Clamp(value, 0, 1);
      gui.SetFontHinting(fhc);
    }
    
    // both the horizontal and vertical text alignment fractions at once - `ParagraphAdvanceAlign` (horizontal) and `ParagraphCrossAlign` (vertical), both `0` = left/top, `1` = right/bottom
    public static void SetTextAlign(this Gui gui, in Vector2 value)
    {
      // Split into the two single-axis setters, so each axis keeps its own change tracking.
      gui.SetParagraphAdvanceAlign(value.X);
      gui.SetParagraphCrossAlign(value.Y);
    }
    
    // both the horizontal and vertical text alignment fractions at once - `ParagraphAdvanceAlign` (horizontal) and `ParagraphCrossAlign` (vertical), both `0` = left/top, `1` = right/bottom
    public static void SetTextAlign(this Gui gui, float x, float y)
    {
      gui.SetParagraphAdvanceAlign(x);
      gui.SetParagraphCrossAlign(y);
    }
    
    // the horizontal (`X`) and vertical (`Y`) pixel offsets applied to the whole text block on top of its alignment
    public static void SetTextOffset(this Gui gui, in Vector2 value)
    {
      // Each axis goes through its own setter and its own change tracking.
      gui.SetTextAdvanceOffset(value.X);
      gui.SetTextCrossOffset(value.Y);
    }
    
    // convenience setter that maps the common [CSS `white-space`](https://developer.mozilla.org/en-US/docs/Web/CSS/white-space) wrapping modes onto the two text line mode states - useful when porting CSS text layouts or when you want a single line to extend past its box
    public static Gui SetWordWrap(this Gui gui, in WordWrap value)
    {
      (LineBreakMode breakMode, LineFeedMode feedMode) = (value) switch
      {
        WordWrap.NoWrapAndNoBreak => (LineBreakMode.Never, LineFeedMode.Inline),
        WordWrap.NoWrap => (LineBreakMode.Never, LineFeedMode.Break),
        WordWrap.Letter => (LineBreakMode.GraphemeOnly, LineFeedMode.Break),
        WordWrap.Word or _ => (LineBreakMode.WordOnly, LineFeedMode.Break),
      };
      // Any value other than the three named ones falls back to word wrapping through the discard
      // arm. NoWrap still breaks at line feeds; NoWrapAndNoBreak keeps them inline as well.
      gui.SetTextLineBreakMode(breakMode);
      gui.SetTextLineFeedMode(feedMode);
      return gui;
    }

    // replaces the alpha of the current BlendColor
    public static void SetOpacity(this Gui gui, float a)
    {
      // Only alpha changes and RGB is taken from the current blend colour. SetOpacity(0.5) on
      // (1,0,0,1) gives (1,0,0,0.5). Going through SetBlendColor keeps its early return and dirty
      // flag.
      gui.SetBlendColor(new (gui.State.BlendColor.RGB, a));
    }

    // sets state value for this element within a Selector chain
    public static void SetState(this Gui gui, in int state)
    {
      gui.State.SetState(state);
    }

    // sets the data scope for this element, until the end of the enclosed scope, with the DataScopeSystem's default cleanup
    public static void SetDataScope(this Gui gui, in string id)
    {
      gui.SetDataScope(TagId.FromString(id));
    }
    
    // sets the data scope for this element, until the end of the enclosed scope, with the DataScopeSystem's default cleanup
    public static unsafe void SetDataScope(this Gui gui, in TagId id)
    {
      ref var dss = ref gui.InternalData.DataScopeSystem;
      // The scope is entered under ParentScopeToUseForSetScope. The flag is raised because the
      // snapshot's scope node pointer changes.
      dss.EnterScope(gui.State.ParentScopeToUseForSetScope, id, dss.DefaultScopeCleanup);
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.ScopeNodePointer;
    }

    // sets the data scope for this element, until the end of the enclosed scope
    public static void SetDataScope(this Gui gui, in string id, float cleanupAfterSecondsUnused)
    {
      gui.SetDataScope(TagId.FromString(id), cleanupAfterSecondsUnused);
    }
    
    // sets the data scope for this element, until the end of the enclosed scope, with the given cleanup
    public static void SetDataScope(this Gui gui, in string id, ScopeCleanup cleanup)
    {
      gui.SetDataScope(TagId.FromString(id), cleanup);
    }
    
    // sets the data scope for this element, until the end of the enclosed scope, with the given cleanup
    public static unsafe void SetDataScope(this Gui gui, in TagId id, ScopeCleanup cleanup)
    {
      // Same as the default-cleanup overload, but with the cleanup supplied by the caller.
      gui.InternalData.DataScopeSystem.EnterScope(gui.State.ParentScopeToUseForSetScope, id, cleanup);
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.ScopeNodePointer;
    }

    // draw order Z - the higher the value is set in the element's scope, the more in front of content with lower z index this element's subtree will be drawn
    public static unsafe void SetZIndex(this Gui gui, in int value)
    {
      // The comparison reads the current z-index node rather than gui.State. Setting the same
      // value twice therefore skips SetZIndex and the dirty flag.
      if (value == gui.InternalData.ZIndexNodeSystem.Current->ZIndex)
        return;
      gui.InternalData.ZIndexNodeSystem.SetZIndex(value, true);
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.ZIndex;
    }
    
    // the axis-aligned screen rect that this element's subtree geometry is clipped to - intersected with the parent's clip
    public static void SetClipRect(this Gui gui, PgRect clipRect, bool overrideClip = false)
    {
      // The new clip is built from the current transform and the current clip area before the
      // equality check. An identical result leaves the flags and the mesh untouched.
      var nextClip = GuiClipArea.FromRect(clipRect, gui.State.Transform, gui.State.ClipArea, overrideClip); 
      if (gui.State.ClipArea == nextClip) { return; }
      gui.State.ClipArea = nextClip;
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.ClipArea;
      gui.CurrentUiMesh.SetClipArea(gui.State.ClipArea);
    }
    
    // the arbitrary SdShape that this element's subtree geometry is clipped to - intersected with the parent's clip - the shape is evaluated in the element's local coordinate system, centered on `position`
    public static void SetClipShape(this Gui gui, Vector2 position, SdShape shape, bool overrideClip = false)
    {
      // Same order as SetClipRect. The shape result is compared by pointer, so each new shape
      // normally counts as a change.
      var nextClip = GuiClipArea.FromShape(position, shape, gui.State.Transform, gui.State.ClipArea, overrideClip);
      if (gui.State.ClipArea == nextClip) { return; }
      gui.State.ClipArea = nextClip;
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.ClipArea;
      gui.CurrentUiMesh.SetClipArea(gui.State.ClipArea);
    }
    
    // the 4x4 matrix that all subsequent positions are transformed by, by default multiplied on top of the current transform
    public static void SetTransform(this Gui gui, Matrix4x4 mtx, bool multiplyInCurrentTransform = true)
    {
      var nextTransform = GuiTransform.CreateTransform(gui, mtx, multiplyInCurrentTransform);
      // ApplyTransformToMeshAndClipRect runs only after the new transform is stored, and only when
      // it differs from the current one.
      if (gui.State.Transform == nextTransform) { return; }
      gui.State.Transform = nextTransform;
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.Transform;
      gui.State.ApplyTransformToMeshAndClipRect();
    }
    
    // a uniform scale around the point `pivot`, by default multiplied on top of the current transform
    public static void SetScale(this Gui gui, float scale, Vector2 pivot, bool multiplyInCurrentTransform = true)
    {
      // The pivot is given in local coordinates but mapped through the current transform, so the
      // scale is built around its screen position. Example: under a translation of (100,0), pivot
      // (10,10) scales around (110,10).
      gui.SetTransform(Matrix4x4.CreateScale(scale, scale, 1, new(PgMath.TransformPoint(pivot, gui.State.Transform.Transform),0)), multiplyInCurrentTransform);
    } 
    
    // a scale with a separate factor per axis around the point `pivot`
    public static void SetScale(this Gui gui, Vector2 scale, Vector2 pivot, bool multiplyInCurrentTransform = true)
    {
      gui.SetTransform(Matrix4x4.CreateScale(scale.X, scale.Y, 1, new(PgMath.TransformPoint(pivot, gui.State.Transform.Transform), 0)), multiplyInCurrentTransform);
    }
    
    // a 2D rotation around the point `pivot`, by `angle` radians, by default multiplied on top of the current transform
    public static void SetRotation(this Gui gui, float angle, Vector2 pivot, bool multiplyInCurrentTransform = true)
    {
      gui.SetTransform(Matrix4x4.CreateRotationZ(angle, new(PgMath.TransformPoint(pivot, gui.State.Transform.Transform), 0 )), multiplyInCurrentTransform);
    } 
   
    // like `SetRotation`, but around the horizontal axis through `pivot`, with the active perspective applied
    public static void SetRotationX(this Gui gui, float angle, Vector2 pivot, bool multiplyInCurrentTransform = true)
    {   
      // A rotation about X or Y tilts out of the screen plane. Perspective is appended so the tilt
      // shows depth when a perspective is active.
      gui.SetTransform(ApplyPerspective(gui, Matrix4x4.CreateRotationX(angle, new(PgMath.TransformPoint(pivot, gui.State.Transform.Transform), 0 ))), multiplyInCurrentTransform);
    } 
    
    // like `SetRotation`, but around the vertical axis through `pivot`, with the active perspective applied
    public static void SetRotationY(this Gui gui, float angle, Vector2 pivot, bool multiplyInCurrentTransform = true)
    {
      gui.SetTransform(ApplyPerspective(gui, Matrix4x4.CreateRotationY(angle, new(PgMath.TransformPoint(pivot, gui.State.Transform.Transform), 0 ))), multiplyInCurrentTransform);
    } 
  
    // offsets all subsequent positions by the given screen pixel amount above the current transform
    public static void SetTranslation(this Gui gui, Vector2 translation, bool multiplyInCurrentTransform = true)
    {
      // A 2D offset has no depth, so no perspective is appended.
      gui.SetTransform(Matrix4x4.CreateTranslation(new Vector3(translation, 0)), multiplyInCurrentTransform);
    }
    
    // like `SetTranslation`, but moves the element along the depth axis too, with the active perspective applied
    public static void SetTranslation(this Gui gui, Vector3 translation, bool multiplyInCurrentTransform = true)
    {
      gui.SetTransform(ApplyPerspective(gui, Matrix4x4.CreateTranslation(translation)), multiplyInCurrentTransform);
    }
    
    // a raw 4x4 transform matrix - with the active perspective appended (`SetTransform` leaves a 3D matrix's depth orthographic)
    public static void SetTransform3D(this Gui gui, Matrix4x4 mtx, bool multiplyInCurrentTransform = true)
    {
      gui.SetTransform(ApplyPerspective(gui, mtx), multiplyInCurrentTransform);
    }

    // enables the plane perspective for the element's subtree
    public static void SetPerspective(this Gui gui, float distance, Vector2 vanishingPoint)
    {
      // The vanishing point is stored in screen space by mapping it through the current transform.
      // No comparison is made, so every call sets the Transform flag.
      ref var tf = ref gui.State.Transform;
      tf.PerspectiveDistance = distance;
      tf.PerspectiveOrigin = PgMath.TransformPoint(vanishingPoint, tf.Transform);
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.Transform;
    }
    
    // with perspective active, appends the perspective to the given matrix - translating the origin to the vanishing point, applying the plane perspective matrix, and translating back
    private static Matrix4x4 ApplyPerspective(Gui gui, Matrix4x4 mtx)
    {
      ref var tf = ref gui.State.Transform;
      // A distance of zero or below means perspective is off, and the matrix is returned
      // unchanged.
      if (tf.PerspectiveDistance <= 0)
      {
        return mtx;
      }
      var o = tf.PerspectiveOrigin;
      // System.Numerics multiplies row vectors left to right. This moves the vanishing point to
      // the origin, projects, then moves back. Reordering would project around the screen origin
      // instead.
      return mtx
        * Matrix4x4.CreateTranslation(-o.X, -o.Y, 0)
        * PgMath.CreatePlanePerspective(tf.PerspectiveDistance)
        * Matrix4x4.CreateTranslation(o.X, o.Y, 0);
    }

    // the interaction mode of the element - shortcut for setting this field directly
    public static void SetGuiMode(this Gui gui, GuiMode mode)
    {
      // There is no equality check, so the GuiMode flag is set on every call.
      gui.State.GuiMode = mode;
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.GuiMode;
    }
    
    // the interaction mode (see `Gui.SetGuiMode`) to `GuiMode.Enabled`
    public static void SetGuiEnabled(this Gui gui) 
    {
      gui.State.GuiMode = GuiMode.Enabled;
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.GuiMode;
    }
    
    // the interaction mode (see `Gui.SetGuiMode`) to `GuiMode.Disabled`
    public static void SetGuiDisabled(this Gui gui) 
    {
      gui.State.GuiMode = GuiMode.Disabled;
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.GuiMode;
    }
    
    // the interaction mode (see `Gui.SetGuiMode`) to `GuiMode.Readonly`
    public static void SetGuiReadonly(this Gui gui) 
    {
      gui.State.GuiMode = GuiMode.Readonly;
      gui.State.DirtySnapshotFlags |= GuiState.StateProp.GuiMode;
    }
    
    // the mouse cursor that this element's subtree gets
    public static void SetCursor(this Gui gui, PgCursor cursor)
    {
      // The cursor sets no dirty flag and has no bit in the delta mask.
      gui.State.Cursor = cursor;
    }
  }
