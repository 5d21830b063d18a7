using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Torridor.Data.Model;

/// <summary>Converts a model's JSON document from one format to the next. The list is indexed by the version each conversion starts from, so entry <c>i</c> takes format <c>i</c> to
/// <c>i + 1</c>. A document without <c>Format</c> is read as version 0.</summary>
internal static class ModelDocumentConversions
    {
    /// <summary>
    /// Written only while a document is read; Apply removes it again once the conversions have run.
    /// </summary>
    public const string FormatProperty = "Format";

    /// <summary>The version a document is written in, which is the number of conversions.</summary>
    public static int Current => All.Length;

    /// <summary>Converts a document to the current format in place. It applies every conversion from the document's version on, then removes the <c>Format</c> property. A document of a newer
    /// format is rejected.</summary>
    public static void Apply(JsonObject document)
        {
        // A missing or null Format counts as 0, so every conversion runs. With two conversions, a
        // document at format 1 runs only ExplicitReferenceEnds.
        int version = document[FormatProperty]?.GetValue<int>() ?? 0;
        // A version equal to All.Length is current and runs nothing. Only a larger one is
        // rejected, because no conversion reads what it means.
        if (version > All.Length)
            throw new JsonException($"The model document has format {version}, newer than this build reads ({All.Length}).");
        for (int i = version; i < All.Length; i++)
            All[i](document);
        // After conversion the document is in the current shape, so the stored number would only
        // go stale. It is dropped.
        document.Remove(FormatProperty);
        }

    /// <summary>
    /// The order is the format numbering. A new conversion goes at the end, and Current grows with
    /// it. Inserting or reordering would change what older documents are converted with.
    /// </summary>
    private static readonly Action<JsonObject>[] All =
        [
            QualifiedNamesWithColons,
            ExplicitReferenceEnds,
        ];

    /// <summary>Format 0 named items '<c>Model.Item</c>'. This conversion rewrites every key with <see cref="FromDotted"/> wherever a reference stands: in type definitions, extended
    /// entities, trees, references, and the label keys (the part before the first '<c>/</c>'). A key written with '<c>::</c>' is rejected.</summary>
    private static void QualifiedNamesWithColons(JsonObject document)
        {
        // Passed by ref only so the '::' error can name the model. Neither the conversion nor
        // FromDotted changes it.
        string? model = (string?)document["Key"];
        foreach (var entity in Objects(document["TypeDefinitions"]))
            {
            Reference(entity["ParentRef"], ref model);
            Reference(entity["DisplayNameFieldRef"], ref model);
            Reference(entity["PrimaryNameFieldRef"], ref model);
            Reference(entity["IdentityFieldRef"], ref model);
            Reference(entity["StatusFieldRef"], ref model);
            foreach (var field in Objects(entity["FieldDefinitions"]))
                Field(field, ref model);
            }
        if (document["ExtendedEntities"] is JsonObject extended)
            {
            // The keys are snapshotted with ToArray because the loop removes and re-adds entries.
            // Changing a JsonObject while enumerating it would throw.
            foreach ((string key, JsonNode? ends) in extended.ToArray())
                {
                // The old key is removed before the new one is set. When the converted key equals
                // the old one, the entry is kept rather than lost.
                extended.Remove(key);
                extended[Dotted(key, ref model)] = ends;
                foreach (var end in Objects(ends))
                    Field(end, ref model);
                }
            }
        foreach (var tree in Objects(document["Trees"]))
            {
            Reference(tree["RootEntityRef"], ref model);
            foreach (var reference in Objects(tree["References"]))
                Reference(reference, ref model);
            }
        foreach (var reference in Objects(document["References"]))
            {
            End(reference["Source"], ref model);
            End(reference["Target"], ref model);
            }
        if (document["Labels"] is JsonObject labels)
            {
            // Each language's object maps label paths to text. Only the part before the first '/'
            // is an item key, and the rest is kept verbatim.
            foreach (var part in labels.Select(language => language.Value).OfType<JsonObject>())
                foreach ((string path, JsonNode? text) in part.ToArray())
                    {
                    int slash = path.IndexOf('/');
                    part.Remove(path);
                    // For example 'M.Item/Caption' keeps '/Caption' and converts only 'M.Item'.
                    part[slash < 0 ? Dotted(path, ref model) : Dotted(path[..slash], ref model) + path[slash..]] = text;
                    }
            }
        }

    /// <summary>Turns each end's <c>DeletesTargets</c> flag into <c>WhenDeleted</c> = <c>DeleteTargets</c>. Where <c>IsPartOfObject</c> is missing, it is filled in: an end is part of the
    /// object unless the other end's type is an input type and its own type is not.</summary>
    private static void ExplicitReferenceEnds(JsonObject document)
        {
        // This runs after QualifiedNamesWithColons, so the keys are already qualified names and
        // compare with EntityKey's values.
        var inputs = InputTypeKeys(document);
        foreach (var reference in Objects(document["References"]))
            {
            if (reference["Source"] is not JsonObject source || reference["Target"] is not JsonObject target)
                continue;
            // Both directions are handled the same way: each end is judged against the other end.
            foreach ((JsonObject end, JsonObject other) in new[] { (source, target), (target, source) })
                {
                // The old flag is always removed. WhenDeleted is written only when it was true, so
                // a false or null flag leaves no WhenDeleted.
                if (end.Remove("DeletesTargets", out var deletes) && deletes?.GetValue<bool>() == true)
                    end["WhenDeleted"] = "DeleteTargets";
                // An existing IsPartOfObject is kept even when it would disagree with the rule.
                if (!end.ContainsKey("IsPartOfObject"))
                    end["IsPartOfObject"] = !inputs.Contains(EntityKey(other)) || inputs.Contains(EntityKey(end));
                }
            }
        }

    private static string? EntityKey(JsonObject end) => (string?)((JsonObject?)end["EntityRef"])?["Key"];

    /// <summary>The qualified keys of the input types and of every type whose parent is one of them, found repeatedly until nothing more is added.</summary>
    private static HashSet<string> InputTypeKeys(JsonObject document)
        {
        var inputs = new HashSet<string>();
        // A document without Key qualifies type keys with an empty model name.
        string model = (string?)document["Key"] ?? "";
        bool changed = true;
        // Repeats until a full pass adds nothing. A child listed before its input parent is picked
        // up on a later pass, so chains of any depth end up in the set.
        while (changed)
            {
            changed = false;
            foreach (var entity in Objects(document["TypeDefinitions"]))
                {
                string key = QualifiedName.Of(model, (string?)entity["Key"] ?? "");
                if (inputs.Contains(key))
                    continue;
                // A ParentRef key is compared as stored. It is already qualified, while the
                // entity's own Key is bare and needs QualifiedName.Of.
                if ((bool?)entity["IsInput"] == true || inputs.Contains((string?)((JsonObject?)entity["ParentRef"])?["Key"]!))
                    changed |= inputs.Add(key);
                }
            }
        return inputs;
        }

    /// <summary>
    /// Anything that is not an array, including null, yields nothing, and elements that are not
    /// objects are skipped.
    /// </summary>
    private static IEnumerable<JsonObject> Objects(JsonNode? node) => (node as JsonArray)?.OfType<JsonObject>() ?? [];
    private static void Field(JsonObject field, ref string? model)
        {
        Reference(((JsonObject?)field["FieldTypeInfo"])?["Ref"], ref model);
        Control(field["DefaultControl"], ref model);
        }

    private static void End(JsonNode? end, ref string? model)
        {
        Reference(((JsonObject?)end)?["EntityRef"], ref model);
        Control(((JsonObject?)end)?["DefaultControl"], ref model);
        }

    private static void Control(JsonNode? control, ref string? model)
        {
        // Only the tree control's key is checked, in its format-0 spelling, before the Ref is
        // rewritten below. Moving that rewrite above this check would stop its Data.Tree reference
        // from being converted.
        if ((string?)((JsonObject?)((JsonObject?)control)?["Ref"])?["Key"] == "BaseModel.TreeControl")
            Reference(((JsonObject?)control)?["Data"]?["Tree"], ref model);
        Reference(((JsonObject?)control)?["Ref"], ref model);
        }

    private static void Reference(JsonNode? reference, ref string? model)
        {
        // A reference whose Key is missing or not a JSON value is left alone.
        if (reference is JsonObject obj && obj["Key"] is JsonValue key)
            obj["Key"] = Dotted(key.GetValue<string>(), ref model);
        }

    /// <summary>Reads a format-0 key. A part that contains a '<c>.</c>' becomes a qualified name made from its two halves. Two parts separated by '<c>:</c>' are joined with
    /// '<c>.</c>'.</summary>
    public static string FromDotted(string key)
        {
        // Only the first '.' splits. For example 'A.B.C' becomes QualifiedName.Of("A", "B.C").
        static string Item(string dotted) => dotted.IndexOf('.') is >= 0 and int dot ? QualifiedName.Of(dotted[..dot], dotted[(dot + 1)..]) : dotted;
        // Only the first ':' separates. Each side is read on its own, and the two are joined with
        // '.'.
        int separator = key.IndexOf(':');
        return separator < 0 ? Item(key) : Item(key[..separator]) + "." + Item(key[(separator + 1)..]);
        }

    /// <summary>Converts a format-0 key with <see cref="FromDotted"/>. A key written with '<c>::</c>' is rejected.</summary>
    private static string Dotted(string key, ref string? model)
        {
        // '::' cannot belong to format 0, so the document is stopped rather than given wrong keys.
        if (key.Contains("::", StringComparison.Ordinal))
            throw new JsonException($"Model '{model}' has no Format, so it is read as format 0 where items are named 'Model.Item', but '{key}' is written with '::': add \"Format\": 1 to the document.");
        return FromDotted(key);
        }
    }
