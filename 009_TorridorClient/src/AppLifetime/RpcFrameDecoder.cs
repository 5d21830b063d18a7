using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading.Tasks;
using MessagePack;
using Torridor.Core;
using Torridor.Data.Serialization;
using Torridor.Rpc;
using SerializerFoundation;
using Torridor.Ui;

namespace Torridor.Client.AppLifetime;

/// Turns a captured frame back into something a human can read, using the <see cref="RpcProcedureDefinitions"/>
/// descriptor published for the method and MessagePack's per-type formatters — no generated (RPC demultiplexing) code involved.
internal static class RpcFrameDecoder
{
    /// <summary>
    /// Bounds on decoded output: total lines across the whole exchange, items shown per collection,
    /// and nesting depth below the top-level value.
    /// </summary>
    private const int MaxLines = 2000;
    private const int MaxCollectionItems = 50;
    private const int MaxDepth = 8;

    /// <summary>One decoded line: its indent depth and text — a request's type per parameter, or a response's value
    /// (nested members indented beneath).</summary>
    public readonly record struct Line(int Depth, string Text);

    /// <summary>
    /// Decodes a captured exchange into lines, naming each parameter and showing its value beneath, so the panel can
    /// show what a setting (say) was changed to without Wireshark and without a copy of the interface. A frame the
    /// decoder cannot read — an older frame, an attachment the codec doesn't understand — ends in a line saying it
    /// could not be decoded rather than failing: this is a dev tool on someone else's frames.
    /// </summary>
    /// <remarks>
    /// Dev-only, like <see cref="RpcFlightRecorder"/> and the Remote panel: a build that trims to its static surface
    /// reports it cannot decode (the data is still there — the log, the grammar panel).
    /// </remarks>
    [UnconditionalSuppressMessage("Trimming", "IL2026",
        Justification = "Dev tool; a trimmed build reports that it cannot decode.")]
    [UnconditionalSuppressMessage("AOT", "IL3050",
        Justification = "Dev tool; a trimmed build reports that it cannot decode.")]
    public static List<Line> Decode(RpcMessageEntry entry)
    {
        List<Line> lines = [];

        // Any exception from lookup, slicing or deserialization ends the list with a
        // could-not-decode line, keeping the lines already produced.
        try
        {
            MethodInfo? method = FindMethod(entry.MethodName);

            // An empty method name and an unrecognised one get different messages; neither half is
            // decoded without the declared signature.
            if (method is null)
            {
                lines.Add(new Line(0,
                    entry.MethodName.Length == 0 ? UiText.NoMethodToDecode : UiText.UnknownProcedure(entry.MethodName)));
                return lines;
            }

            // A null frame with a nonzero byte count means the half was seen but dropped as too
            // large; a null frame with zero bytes means there was no such half, so nothing is
            // added.
            if (entry.RequestFrame is not null)
                DecodeRequest(entry.RequestFrame, method, lines);
            else if (entry.RequestBytes > 0)
                lines.Add(new Line(0, UiText.RequestTooLargeToKeep));

            if (entry.ResponseFrame is not null)
                DecodeResponse(entry.ResponseFrame, method, lines);
            else if (entry.ResponseBytes > 0)
                lines.Add(new Line(0, UiText.ResponseTooLargeToKeep));
        }
        catch (Exception ex)
        {
            lines.Add(new Line(0, UiText.CouldNotDecode(ex.Message)));
        }

        return lines;
    }

    /// <summary>"IServerProcedures.GetAudioDevices" → the descriptor's method — the log's only record of a call's
    /// argument types.</summary>
    private static MethodInfo? FindMethod(string qualifiedName)
    {
        // Splits at the first dot only: "IServerProcedures.GetAudioDevices" gives
        // "IServerProcedures" and "GetAudioDevices". A name with no dot is unknown.
        int dot = qualifiedName.IndexOf('.');
        if (dot < 0) return null;

        string interfaceName = qualifiedName[..dot];
        string methodName = qualifiedName[(dot + 1)..];

        return interfaceName switch
        {
            "IServerProcedures" => Method(typeof(IServerProcedures), methodName),
            "IDirectoryProcedures" => Method(typeof(IDirectoryProcedures), methodName),
            "IClientProcedures" => Method(typeof(IClientProcedures), methodName),
            _ => null,
        };
    }

    /// <summary>
    /// GetMethod by name alone throws AmbiguousMatchException for an overloaded name, which Decode
    /// reports as could-not-decode.
    /// </summary>
    private static MethodInfo? Method(
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicMethods)] Type type, string name)
        => type.GetMethod(name);

    [RequiresUnreferencedCode("Reads values by runtime type.")]
    [RequiresDynamicCode("Reads values by runtime type.")]
    private static void DecodeRequest(byte[] frame, MethodInfo method, List<Line> lines)
    {
        lines.Add(new Line(0, UiText.Request));

        // Skips a fixed 17-byte header before the payload; a frame shorter than 17 bytes throws
        // here and is reported by Decode.
        var reader = new ReadOnlySpanReadBuffer(frame.AsSpan(17));
        reader.ReadString(); // method name: already shown by the panel

        // Parameters are read in declaration order, one MessagePack value each, so the reader must
        // advance exactly one value per parameter.
        foreach (ParameterInfo parameter in method.GetParameters())
        {
            object? value = MessagePackSerializer.Deserialize(parameter.ParameterType, ref reader, TorridorSerializer.Options);
            Describe(parameter.Name ?? "?", value, 1, lines);
        }
    }

    [RequiresUnreferencedCode("Reads values by runtime type.")]
    [RequiresDynamicCode("Reads values by runtime type.")]
    private static void DecodeResponse(byte[] frame, MethodInfo method, List<Line> lines)
    {
        lines.Add(new Line(0, UiText.Response));

        var reader = new ReadOnlySpanReadBuffer(frame.AsSpan(17));
        // Reads the response header and leaves the reader at the result bytes.
        ResponseMetaData header = RpcCodec.ReadResponseHeader(Guid.Empty, ref reader);

        if (header.Attachment is { Length: > 0 } attachment)
            lines.Add(new Line(1, UiText.AttachmentBytes(attachment.Length)));

        // An error response carries no result value, so decoding stops after the error line.
        if (header.Error is { } error)
        {
            lines.Add(new Line(1, UiText.ErrorDetail(error)));
            return;
        }

        // The result: the declared return type's argument (task types declare their result; `void` declares none), and
        // those bytes — everything after the header — are the value.
        Type? returnType = method.ReturnType;
        // Only Task<T> yields a value; Task, void and any other generic type such as ValueTask<T>
        // show no result line.
        if (returnType is null || !returnType.IsGenericType
            || returnType.GetGenericTypeDefinition() != typeof(Task<>)) return;

        object? value = MessagePackSerializer.Deserialize(returnType.GetGenericArguments()[0], ref reader, TorridorSerializer.Options);
        Describe(UiText.Result, value, 1, lines);
    }

    /// <summary>
    /// A value, named: scalars and strings inline, a collection by its size then its first items, anything else as its
    /// type with its fields indented beneath. The count and depth are bounds, not presentation: a huge value (a
    /// screensaver "programs" string, today) must not turn a panel into thousands of lines.
    /// </summary>
    [RequiresUnreferencedCode("Reads members by reflection.")]
    private static void Describe(string name, object? value, int depth, List<Line> lines)
    {
        // Checked on entry to every call, so once the limit is reached all remaining nested
        // members and items are silently dropped.
        if (lines.Count >= MaxLines) return;

        switch (value)
        {
            case null:
                lines.Add(new Line(depth, name + ": null"));
                return;
            // Strings are cut at 200 characters with "..." appended, so one long string stays a
            // single bounded line.
            case string s:
                lines.Add(new Line(depth,
                    name + ": \"" + (s.Length > 200 ? s[..200] + "..." : s) + "\""));
                return;
            // Byte arrays are shown by length only; without this case they would be enumerated
            // item by item as a collection.
            case byte[] bytes:
                lines.Add(new Line(depth, $"{name}: byte[{bytes.Length}]"));
                return;
        }

        Type type = value.GetType();
        if (type.IsPrimitive || type.IsEnum || value is Guid or decimal or DateTime or DateTimeOffset or TimeSpan)
        {
            lines.Add(new Line(depth, $"{name}: {value}"));
            return;
        }

        // Strings and byte arrays are handled above, so only true collections and dictionaries
        // reach here.
        if (value is IEnumerable items)
        {
            int shown = 0, count = 0;
            // The header line is reserved first so it sits above its items; its text needs the
            // total count, known only after enumeration.
            int headerIndex = lines.Count;
            lines.Add(new Line(depth, name)); // patched below once the count is known
            // The whole collection is enumerated to count it, even past the 50 items shown or at
            // maximum depth.
            foreach (object? item in items)
            {
                if (shown < MaxCollectionItems && depth < MaxDepth)
                    Describe($"[{shown}]", item, depth + 1, lines);
                shown++;
                count++;
            }
            lines[headerIndex] = new Line(depth, count > MaxCollectionItems
                ? UiText.ItemsFirst50(name, count) : UiText.ItemsCount(name, count));
            return;
        }

        // Any other object shows its type name, then its public instance fields and readable
        // non-indexed properties one level deeper. Depth stops cyclic object graphs.
        lines.Add(new Line(depth, name + ": " + type.Name));
        if (depth >= MaxDepth) return;

        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            Describe(field.Name, field.GetValue(value), depth + 1, lines);
        foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            if (property.GetIndexParameters().Length == 0 && property.GetMethod is not null)
                Describe(property.Name, property.GetValue(value), depth + 1, lines);
    }
}
