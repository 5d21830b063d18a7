namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// A condition a search narrows objects by; the concrete criteria beside it implement it.
/// </summary>
public interface ISearchCriterion;
