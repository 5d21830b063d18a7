/*
 * Records render work as a list of operations in scratch memory instead of running it. Blit and
 * Draw overloads fill in a destination rect (the whole view when none is given), copy their
 * unmanaged argument struct into scratch through PushArgs, and append a PgRenderOp through AddOp.
 * Temporary textures are only declared here: AddTemp stores a size and clear setting and returns a
 * view that refers to that declaration by index. The op and temp arrays both start at a fixed size
 * and double when full, copying the used entries into a new scratch array.
 */
using System.Numerics;
using RalnoNia.Internal;

namespace RalnoNia;

public unsafe ref partial struct PgRenderCommands
{
    public PgTextureView GetTempTexture(Vector2 sizePx)
    {
        // The default colour is stored but has no effect, because clear is false.
        return AddTemp(sizePx, clear: false, default);
    }

    public PgTextureView GetTempTexture(Vector2 sizePx, PgColor clearColor)
    {
        // The colour is converted to its four-byte form for the declaration.
        return AddTemp(sizePx, clear: true, (PgColor4B)clearColor);
    }

    public void Blit(PgTextureView src, PgTextureView dst)
    {
        PgCopyProgramArgs args = default;
        args.Input = src;
        // A plain copy is a blit with the built-in copy program, whose args carry only the source
        // view.
        Blit<PgCopyProgramArgs>(PgRenderEffects.Internal.CopyProgram, args, dst);
    }

    public void Blit(PgTextureView src, PgRect srcRect, PgTextureView dst)
    {
        // The source rect narrows the source view, and the destination is the whole dst view.
        Blit(src.Region(srcRect), dst);
    }

    public void Blit(PgTextureView src, PgRect srcRect, PgTextureView dst, PgRect dstRect)
    {
        Blit(src.Region(srcRect), dst.Region(dstRect));
    }

    public void Blit<TArgs>(PgPixelProgram program, in TArgs args, PgTextureView dst)
        where TArgs : unmanaged
    {
        // With no rect given, the blit covers the destination view's full region.
        Blit(program, args, dst, dst.RegionPx);
    }

    public void Blit<TArgs>(PgPixelProgram program, in TArgs args, PgTextureView dst, PgRect dstRect)
        where TArgs : unmanaged
    {
        PgRenderOp op = default;
        op.Kind = PgRenderOpKind.Blit;
        op.Blit.Program = program;
        op.Blit.Args = PushArgs(program, args);
        op.Blit.Dst = dst;
        op.Blit.DstRect = dstRect;
        AddOp(op);
    }

    public void Draw(PgTextureView dst)
    {
        // This draw has no program or args, so those op fields keep their defaults.
        Draw(dst, dst.RegionPx);
    }

    public void Draw(PgTextureView dst, PgRect dstRect)
    {
        PgRenderOp op = default;
        op.Kind = PgRenderOpKind.Draw;
        op.Draw.Dst = dst;
        op.Draw.DstRect = dstRect;
        AddOp(op);
    }

    public void Draw<TArgs>(PgPixelProgram program, in TArgs args, PgTextureView dst)
        where TArgs : unmanaged
    {
        Draw(program, args, dst, dst.RegionPx);
    }

    public void Draw<TArgs>(PgPixelProgram program, in TArgs args, PgTextureView dst, PgRect dstRect)
        where TArgs : unmanaged
    {
        PgRenderOp op = default;
        op.Kind = PgRenderOpKind.Draw;
        op.Draw.Program = program;
        op.Draw.Args = PushArgs(program, args);
        op.Draw.Dst = dst;
        op.Draw.DstRect = dstRect;
        AddOp(op);
    }

    PgTextureView AddTemp(Vector2 sizePx, bool clear, PgColor4B clearColor)
    {
        // The first temp allocates 16 slots. When TempCount reaches capacity, a double-sized array
        // is pushed and the used entries are copied, so a full 16 grows to 32.
        if (Internal->Temps.Count == 0)
            Internal->Temps = Internal->Scratch.PushArray<PgTempTextureDecl>(16);
        else if (Internal->TempCount >= Internal->Temps.Count)
        {
            var grownTemps = Internal->Scratch.PushArray<PgTempTextureDecl>(Internal->Temps.Count * 2);
            for (int i = 0; i < Internal->TempCount; i++)
                grownTemps[i] = Internal->Temps[i];
            Internal->Temps = grownTemps;
        }
        var decl = default(PgTempTextureDecl);
        // Fractional sizes round up and never drop below one pixel: 10.2 by 0 becomes 11 by 1.
        decl.WidthPx = (int)PgMath.Max(1f, PgMath.Ceiling(sizePx.X));
        decl.HeightPx = (int)PgMath.Max(1f, PgMath.Ceiling(sizePx.Y));
        decl.Clear = clear;
        decl.ClearColor = clearColor;
        // The id is the declaration's index, and growth copies entries to the same positions, so
        // earlier ids still point at their declarations.
        var id = Internal->TempCount;
        Internal->Temps[id] = decl;
        Internal->TempCount++;
        return new PgTextureView
        {
            Kind = PgTextureViewKind.Temp,
            Id = id,
            RegionPx = new PgRect(0f, 0f, decl.WidthPx, decl.HeightPx),
        };
    }

    View<byte> PushArgs<TArgs>(PgPixelProgram program, in TArgs args)
        where TArgs : unmanaged
    {
        // The program's data is looked up before its args are stored, and the return value is
        // discarded.
        _ = PgRenderEffects.GetProgramData(program);
        var typed = Internal->Scratch.PushArray<TArgs>(1);
        typed[0] = args;
        // Args go into a one-element scratch array and are exposed as raw bytes, so ops can hold
        // any unmanaged args type in one field.
        return typed.Reinterpret<byte>();
    }

    void AddOp(PgRenderOp op)
    {
        // Ops start with 64 slots and double when full; for example, the 65th op grows the array
        // to 128.
        if (Internal->Ops.Count == 0)
            Internal->Ops = Internal->Scratch.PushArray<PgRenderOp>(64);
        else if (Internal->OpCount >= Internal->Ops.Count)
        {
            var grownOps = Internal->Scratch.PushArray<PgRenderOp>(Internal->Ops.Count * 2);
            for (int i = 0; i < Internal->OpCount; i++)
                grownOps[i] = Internal->Ops[i];
            Internal->Ops = grownOps;
        }
        Internal->Ops[Internal->OpCount] = op;
        Internal->OpCount++;
    }
}
