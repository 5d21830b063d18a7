using System.Text.Json.Serialization;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// A condition a search narrows objects by; the concrete criteria beside it implement it. In a
/// query's JSON each criterion carries its kind under <c>$t</c>, as the sources do.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$t")]
[JsonDerivedType(typeof(MultiCriterion), "multi")]
[JsonDerivedType(typeof(IdCriterion), "id")]
[JsonDerivedType(typeof(AssocCriterion), "assoc")]
[JsonDerivedType(typeof(FullTextCriterion), "text")]
[JsonDerivedType(typeof(FieldCriterion), "field")]
[JsonDerivedType(typeof(NotCriterion), "not")]
[JsonDerivedType(typeof(CurrentUserCriterion), "currentUser")]
[JsonDerivedType(typeof(TypeCriterion), "type")]
[JsonDerivedType(typeof(RepeatCriterion), "repeat")]
[JsonDerivedType(typeof(ValueCriterion), "value")]
[JsonDerivedType(typeof(TargetsCriterion), "targets")]
public interface ISearchCriterion;
