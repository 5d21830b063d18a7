using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.FieldTypes;
using Torridor.Data.Model;

namespace Torridor.BaseModel.Widgets;

/// <summary>
/// How a type's things look as a card: its cover, its title, the fields it shows and its
/// badges. Held as json; with none set, a layout is generated from the type's fields.
/// </summary>
internal sealed class CardLayout
{
  /// <summary>
  /// Unknown members make deserializing fail instead of being dropped, and non-nullable members
  /// must be present.
  /// </summary>
  public static readonly JsonSerializerOptions Options = new() { RespectNullableAnnotations = true, UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow };

  public CardCover Cover { get; set; }

  /// <summary>
  /// The file field a card shows as its cover, when the cover is a field.
  /// </summary>
  public Guid CoverFieldId { get; set; }

  /// <summary>
  /// The field a card shows as its title; empty for none.
  /// </summary>
  public Guid TitleFieldId { get; set; }

  /// <summary>
  /// The fields to show in a card, in order.
  /// </summary>
  public List<Guid> Fields { get; set; } = [];

  /// <summary>
  /// The fields whose values a card shows as its badges.
  /// </summary>
  public List<Guid> Badges { get; set; } = [];

  /// <summary>
  /// Returns the card layout JSON, generating one when none was held yet.
  /// </summary>
  public static CardLayout Read(string json, EntityDefinition type)
  {
    // An empty string means no layout was ever stored, so the generated default is used.
    if (json.Length is 0) return Generated(type);
    // A failed or null result falls back to the generated layout instead of throwing.
    CardLayout? layout = Torridor.Data.SafeJson.Deserialize<CardLayout>(json.AsSpan(), Options).Item1;
    return layout ?? Generated(type);
  }

  public string ToJson() => JsonSerializer.Serialize(this, Options);

  /// <summary>
  /// Lists are copied so edits to the copy leave this layout unchanged.
  /// </summary>
  public CardLayout Copy() => new()
  {
    Cover = Cover, CoverFieldId = CoverFieldId, TitleFieldId = TitleFieldId,
    Fields = [ .. Fields ], Badges = [ .. Badges ],
  };

  /// <summary>
  /// The ids of the fields this layout names: the cover, the title, the fields and the badges.
  /// </summary>
  public IEnumerable<Guid> FieldIds()
  {
    // The cover and title are yielded even when empty, so callers may see Guid.Empty.
    yield return CoverFieldId;
    yield return TitleFieldId;
    foreach (Guid id in Fields) yield return id;
    foreach (Guid id in Badges) yield return id;
  }

  /// <summary>
  /// The layout for a type without one of its own: the first file field as its cover, and its
  /// first fields that are neither computed nor files.
  /// </summary>
  public static CardLayout Generated(EntityDefinition type)
  {
    // A computed Blob field never counts as a file here, so it is never picked as a cover.
    FieldDefinition? file = type.GetAllFieldDefinitions().FirstOrDefault(IsFile);

    return new CardLayout
    {
      Cover = file is null ? CardCover.None : CardCover.Field,
      CoverFieldId = file?.Id ?? Guid.Empty,
      Fields = DefaultFields(type, 2).Select(x => x.Id).ToList(),
    };
  }

  static FieldDefinition[] DefaultFields(EntityDefinition type, int count) => [ .. type.GetAllFieldDefinitions()
    .Where(field => !field.IsComputed && field != type.DisplayNameField && field.OwningEntity.Id != RootEntity.TypId && !IsFile(field))
    .Take(count) ];

  public static bool IsFile(FieldDefinition field) => !field.IsComputed && field.FieldTypeInstance is BlobField;

  /// <summary>
  /// Ids that no longer resolve are dropped instead of failing, and hiddenFieldId is left out of
  /// fields and badges.
  /// </summary>
  public CardView Resolve(ModelCollection model, Guid hiddenFieldId)
  {
    return new CardView
    {
      Cover = Cover,
      CoverField = Cover == CardCover.Field && model.TryGetById<FieldDefinition>(CoverFieldId, out var coverField) && IsFile(coverField) ? coverField : null,
      Title = TitleFieldId != Guid.Empty && model.TryGetById<IField>(TitleFieldId, out var title) ? title : null,
      Fields = Visible(model, Fields, hiddenFieldId),
      Badges = Visible(model, Badges, hiddenFieldId),
    };
  }

  static IField[] Visible(ModelCollection model, List<Guid> ids, Guid hiddenFieldId)
  {
    List<IField> fields = [];
    foreach (Guid id in ids)
    {
      // Order of the stored ids is kept; a duplicate id shows twice.
      if (id != hiddenFieldId && model.TryGetById<IField>(id, out var field)) fields.Add(field);
    }
    return fields.ToArray();
  }
}

/// <summary>
/// A card, as a type's layout gives it: the cover, the cover's field, the title, the fields
/// in order and the badges.
/// </summary>
internal sealed class CardView
{
  public CardCover Cover;
  public FieldDefinition? CoverField;
  public IField? Title;
  public IField[] Fields = [];
  public IField[] Badges = [];
}
