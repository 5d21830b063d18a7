/*
 * Turns each entity type of a model into the C# source of one handle struct and yields it lazily
 * as a (file name, text) pair. GenerateSources chooses how an entity's type name is written, and
 * Entity uses that choice for every reference it emits. Entity builds the file through one
 * SourceBuilder, in this order: usings, the struct header, constructors, session and id, one
 * property per field, one property per reference, then casts, equality, the type id, a wire
 * formatter and a nested Fields class. The indent is raised for the struct body and lowered before
 * the closing brace.
 */
#nullable enable

using Torridor.Data.Model;

namespace Torridor.Data.CodeGen;

/// <summary>
/// Writes the entity handles of a model as C# source, one file per entity type: a struct over a
/// session and an object id, whose properties read and write the object's fields, with its casts,
/// equality, type id and field ids, in the shape of the base model's own entities.
/// </summary>
internal static class ModelGenerator
{
    /// <param name="ns">The namespace of the model's own entities.</param>
    /// <param name="lookup">The namespace of another model's entities, for references that point there.</param>
    public static IEnumerable<(string FileName, string Source)> GenerateSources(Model.Model model, string ns,
        Func<Model.Model, string> lookup)
    {
        // Model identity is by reference, so only an entity whose Model is this same instance
        // keeps its bare key. For example, an entity Tag in another model, whose lookup gives
        // Other.Ns, is written global::Other.Ns.Tag, which a same-named type in ns cannot shadow.
        foreach (var entity in model.TypeDefinitions)
            yield return ($"{entity.Key}.cs", Entity(entity, ns, other => ReferenceEquals(other.Model, model)
                ? other.Key : $"global::{lookup(other.Model)}.{other.Key}"));
    }

    private static string Entity(EntityDefinition entity, string ns, Func<EntityDefinition, string> typeName)
    {
        var name = entity.Key;
        var b = new SourceBuilder();
        foreach (var line in new[] { "System", "System.Text", "MessagePack", "SerializerFoundation", "Torridor.BaseModel.Entities",
                     "Torridor.BaseModel.Values", "Torridor.Data", "Torridor.Data.DatabaseLayer", "Torridor.Data.Model",
                     "Torridor.Data.Serialization" })
            b.AppendLine($"using {line};");
        b.AppendLine();
        b.AppendLine("#nullable enable");
        b.AppendLine("#pragma warning disable CS0108 // hides inherited members; missing new keyword");
        b.AppendLine();
        b.AppendLine($"namespace {ns};");
        b.AppendLine();
        b.AppendLine($"[MessagePackFormatter(typeof({name}.EntityWireFormatter<,>))]");
        b.AppendLine($"public struct {name} : IWithObjId, ITransactionObject, IEquatable<{name}>");
        b.AppendLine("{");
        // This indent and RemoveIndent at the end bracket the struct body; SourceBuilder writes
        // empty lines with no indent.
        b.AddIndent();
        // The parameterless constructor leaves the handle with no session and an empty id, the
        // same as default.
        Lines(b, $"public {name}()", "{", "    _objId = new Guid();", "    _dbSession = null;", "}", "");
        // A link object is made between its two ends; any other object by its session alone.
        if (entity.LinkOf is { } link)
            Lines(b, $"public static {name} Of<TSource, TTarget>(TSource source, TTarget target)",
                "    where TSource : notnull, ITransactionObject", "    where TTarget : notnull, ITransactionObject", "{",
                $"    return new() {{ DbSession = source.DbSession, ObjId = source.DbSession.RegisterLink(source.ObjId, {Id(link.Source.Id)}, target.ObjId, {Id(link.Target.Id)}) }};",
                "}", "");
        else
            Lines(b, $"public {name}(DbSession dbSession)", "{", "    _dbSession = null;", "    DbSession = dbSession;",
                "    ObjId = DbSession.CreateObj(TypId);", "}", "");
        // The getters are marked readonly so that the readonly equality and cast members can call
        // them on a readonly instance without a defensive copy.
        Lines(b, "private DbSession? _dbSession;", "public DbSession? DbSession", "{", "    readonly get => _dbSession;",
            "    set => _dbSession = value;", "}", "", "private Guid _objId;", "public Guid ObjId", "{",
            "    readonly get => _objId;", "    set => _objId = value;", "}");

        // A read-only field and a computed field both pass true as the last argument, so they are
        // generated alike.
        foreach (var field in entity.GetAllFieldDefinitions())
        {
            b.AppendLine();
            field.FieldTypeInstance.GenerateProperty(b, field.Key, field.IsReadOnly || field.IsComputed);
        }
        // The inverse names the other entity's field id for the same association. For a reference
        // Tags whose OtherKey is Items on entity Tag, it is Tag.Fields.Items, so both ends' ids
        // reach the helper.
        foreach (var reference in entity.GetAllReferenceFields())
        {
            var other = typeName(reference.OtherEntity);
            var inverse = $"{other}.Fields.{reference.OtherKey}";
            b.AppendLine();
            // Multiple becomes a collection property and SingleOptional a nullable one whose
            // setter passes Guid.Empty for null; any other RefType is treated as a required single
            // reference.
            if (reference.RefType == RefType.Multiple)
                Lines(b, $"public AssocCollection<{other}> {reference.Key}", "{",
                    $"    get => new(DbSession, ObjId, Fields.{reference.Key}, {inverse});", "}");
            else if (reference.RefType == RefType.SingleOptional)
                Lines(b, $"public {other}? {reference.Key}", "{",
                    $"    get => GeneratedCodeHelper.GetNullableAssoc<{other}>(DbSession, ObjId, Fields.{reference.Key});",
                    $"    set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.{reference.Key}, value?.ObjId ?? Guid.Empty, {inverse});", "}");
            else
                Lines(b, $"public {other} {reference.Key}", "{",
                    $"    get => GeneratedCodeHelper.GetAssoc<{other}>(DbSession, ObjId, Fields.{reference.Key});",
                    $"    set => GeneratedCodeHelper.SetAssoc(DbSession, ObjId, Fields.{reference.Key}, value.ObjId, {inverse});", "}");
        }

        b.AppendLine();
        // TryCastFrom reads the stored type of the object and asks IsAssignableFrom whether it is
        // this entity's TypId or a subtype. On a mismatch the result is default, whose null
        // DbSession makes it return false, and the explicit cast then throws InvalidCastException.
        // Equality needs the same session instance and the same id. GetEntityDefinition and
        // GetTypId assume a session is set.
        Lines(b, "public EntityDefinition GetEntityDefinition() => DbSession!.ModelCollection.GetById<EntityDefinition>(GetTypId());", "",
            "public Guid GetTypId() => DbSession!.GetTypId(ObjId);", "",
            $"public static implicit operator RootEntity({name} value) => new() {{ DbSession = value.DbSession, ObjId = value.ObjId }};", "",
            $"public static explicit operator {name}(RootEntity value)", "{",
            $"    if (!TryCastFrom(value, out var result))",
            $"        throw new InvalidCastException($\"Cannot cast '{{nameof(RootEntity)}}' to '{{nameof({name})}}'\");",
            "    return result;", "}", "",
            $"public static bool TryCastFrom(RootEntity value, out {name} result)", "{",
            "    var typId = value.DbSession!.GetTypId(value.ObjId);",
            "    result = GeneratedCodeHelper.IsAssignableFrom(value.DbSession, TypId, typId)",
            "        ? new() { DbSession = value.DbSession, ObjId = value.ObjId } : default;",
            "    return result.DbSession is not null;", "}", "",
            $"public static bool operator ==({name} a, {name} b) => ReferenceEquals(a.DbSession, b.DbSession) && a.ObjId == b.ObjId;",
            $"public static bool operator !=({name} a, {name} b) => !(a == b);",
            $"public bool Equals({name} other) => this == other;",
            $"public override bool Equals(object? obj) => obj is {name} x && Equals(x);",
            "public override int GetHashCode() => HashCode.Combine(DbSession, ObjId);",
            "public override string ToString() => ObjId.ToString();", "",
            $"public static Guid TypId {{ get; }} = {Id(entity.Id)};", "",
            $"public sealed class EntityWireFormatter<TWriteBuffer, TReadBuffer> : EntityFormatter<TWriteBuffer, TReadBuffer, {name}>",
            "    where TWriteBuffer : struct, IWriteBuffer, allows ref struct",
            "    where TReadBuffer : struct, IReadBuffer, allows ref struct", "{", "}", "",
            "public static class Fields", "{");
        // Fields lists the ids from GetAllFields; the field and reference properties above name
        // their ids here as Fields.Key.
        foreach (var field in entity.GetAllFields())
            b.AppendLine($"    public static readonly Guid {field.Key} = {Id(field.Id)};");
        b.AppendLine("}");
        b.RemoveIndent();
        b.AppendLine("}");
        return b.ToString();
    }

    /// <summary>The id as the base model's entities write it: its bytes, so no parse runs.</summary>
    private static string Id(Guid id) => $"new Guid(new byte[]{{{string.Join(", ", id.ToByteArray())}}})";

    /// <summary>
    /// Each string becomes its own line at the current indent, and "" gives a blank line.
    /// </summary>
    private static void Lines(SourceBuilder b, params string[] lines)
    {
        foreach (var line in lines)
            b.AppendLine(line);
    }
}
