namespace Torridor.Data.Model;

/// <summary>
/// How a widget is addressed, always as a full key: a binding that doesn't exist yet can
/// only name a widget by the key the contributing plugin gave it, so the referencing
/// model's own full key applies.  Qualified references ("other-model.taller") address a
/// widget its model doesn't own and never reach a binding's <see cref="WidgetRef.Key"/>.
/// </summary>
public readonly record struct WidgetRef(string Key)
{
    public static WidgetRef Create(string modelKey, string key)
        => new(QualifiedName.Of(modelKey, key));

    public override string ToString() => Key;
}
