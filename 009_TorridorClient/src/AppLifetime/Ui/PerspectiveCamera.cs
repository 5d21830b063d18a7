using System;
using System.Numerics;
using RalnoNia;

namespace Torridor.Client.AppLifetime.Ui;

/// <summary>
/// A perspective camera: eye position, look target, up direction, the vertical
/// field of view and the near and far clip distances.
/// </summary>
public struct PerspectiveCamera {
    /// <summary>The eye position in world space.</summary>
    public Vector3 Position;

    /// <summary>The world-space point the camera looks at.</summary>
    public Vector3 Target;

    /// <summary>The <b>screen-space</b> up direction; it is negated for the view matrix.
    /// The default points up on the screen.</summary>
    public Vector3 Up = new(0, -1, 0);

    /// <summary>The vertical field of view, in radians.</summary>
    public float FieldOfView = MathF.PI / 3;

    /// <summary>The near clip distance.</summary>
    public float Near = 1;

    /// <summary>The far clip distance.</summary>
    public float Far = 10000;

    public PerspectiveCamera() {
    }

    /// <summary>A perspective camera head-on at <paramref name="viewport"/>'s center, at the
    /// distance where the vertical extent exactly fills its height with the given fov.
    /// Points on the z=0 plane then project to their own screen coordinates — world coords
    /// are viewport pixels (y-down screen conventions).</summary>
    public static PerspectiveCamera Framing(PgRect viewport, float fieldOfView = MathF.PI / 3) {
        var referencePoint = new Vector3(viewport.Center, 0);
        // Half the height over tan(fov/2). With a height of 600 and fov π/3, that is 300 / 0.577 ≈
        // 520 units.
        var distance = viewport.Height / 2 / MathF.Tan(fieldOfView / 2);
        return new PerspectiveCamera {
            Position = referencePoint + new Vector3(0, 0, distance), Target = referencePoint,
            FieldOfView = fieldOfView, Far = distance * 10,
        };
    }

    /// <summary>The transform from world space onto the viewport: view and perspective
    /// projection, then clip space scaled to half the viewport size and moved to its center.
    /// Identity while the viewport is empty (not laid out yet).</summary>
    public readonly Matrix4x4 ToMatrix(PgRect viewport) {
        // A zero height would divide by zero in the aspect ratio, so an empty viewport returns
        // Identity.
        if (viewport.Width <= 0 || viewport.Height <= 0)
            return Matrix4x4.Identity;
        // Up is negated because the view matrix expects a world-space up, while this field uses
        // y-down screen space.
        var view = Matrix4x4.CreateLookAt(Position, Target, -Up);
        var projection = Matrix4x4.CreatePerspectiveFieldOfView(FieldOfView, viewport.Width / viewport.Height, Near, Far);
        // Clip-space −1..1 is scaled to half the size, then moved to the center, so it covers the
        // whole viewport.
        var toViewport = Matrix4x4.CreateScale(viewport.Width / 2, viewport.Height / 2, 1)
            * Matrix4x4.CreateTranslation(viewport.Center.X, viewport.Center.Y, 0);
        // System.Numerics uses row vectors, so this product applies view first, then projection,
        // then the viewport mapping.
        return view * projection * toViewport;
    }
}
