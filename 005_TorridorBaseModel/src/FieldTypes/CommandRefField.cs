/*
 * Validates a string field whose value names a command. A value passes if it is empty, the "*"
 * wildcard, or a key in the model's command table. The stored bytes are UTF-16 text, and each
 * check reinterprets them as chars in place rather than building a string. InputType maps the same
 * values to the entity a selector searches in: the root entity for "*", or the command's bound
 * type.
 */
using System.Runtime.InteropServices;
using Torridor.BaseModel.Entities;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel.FieldTypes;

internal sealed class CommandRefField() : StringField()
        , IFieldType
        , IValidatedFieldType
{
    public const string All = "*";

    public new Text? Validate(ReadOnlySpan<byte> value, DbSession session)
    {
        // An empty value is allowed, and "*" passes before any lookup, so the command table never
        // has to contain the wildcard.
        if (
            value.Length > 0
            && !IsAll(value)
            && Command(value, session.ModelCollection) == null
        )
        {
            // Only this failure path allocates a string, so that the error message can quote the
            // rejected name.
            return BaseModelText.NoSuchCommand(
                new string(MemoryMarshal.Cast<byte, char>(value))
            );
        }
        return null;
    }

    // The entity a selector field is searched in: the bound type of a command, or the root
    // entity for "*". Null while the command is unknown or unbound.
    public static EntityDefinition? InputType(ModelCollection model, string command)
    {
        if (command == All)
        {
            return model.GetById<EntityDefinition>(RootEntity.TypId);
        }
        return model.Commands.TryGetValue(command, out CommandDeclaration? decl)
            && decl.IsBound
            && model.TryGetById(decl.BoundType, out EntityDefinition? inputType)
            ? inputType
            : null;
    }

    public static bool IsAll(ReadOnlySpan<byte> value) =>
        MemoryMarshal.Cast<byte, char>(value).SequenceEqual(All.AsSpan());

    public static CommandDeclaration? Command(ReadOnlySpan<byte> value, ModelCollection model)
    {
        // The span-keyed alternate lookup finds the command without allocating a string key for
        // each validation.
        return
            model.Commands.GetAlternateLookup<ReadOnlySpan<char>>().TryGetValue(
                MemoryMarshal.Cast<byte, char>(value),
                out CommandDeclaration? decl
            )
            ? decl
            : null;
    }
}
