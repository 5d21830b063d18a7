using System.Collections.Immutable;
using RalnoNia;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.Shared.Ui;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;

namespace Torridor.Client.PluginLifetime;

/// <summary>
///     The published collection with the model draft applied, rebuilt only when either the draft or the
///     published collection changes.
/// </summary>
sealed class DraftCollection(ProjectScope projectScope)
{
    ModelCollection? _builtFromPublished;
    ModelData? _builtFromDraft;

    /// <summary>
    ///     The last draft that applied, kept through a bad text so the preview still shows the model as
    ///     it was rather than the published one under what claims to be an edit.
    /// </summary>
    ModelCollection? _collection;
    string? _error;

    public ModelCollection Collection
    {
        get
        {
            Build();
            return _collection!;
        }
    }

    /// <summary>
    ///     Why <see cref="Collection"/> is working from an older draft - null while it is current.
    /// </summary>
    public string? Error
    {
        get
        {
            Build();
            return _error;
        }
    }

    void Build()
    {
        var draft = projectScope.ModelDraft.Document;
        var published = projectScope.Session!.ModelCollection;
        // Reference equality: a new draft or collection instance rebuilds even when its content is
        // equal.
        if (ReferenceEquals(published, _builtFromPublished) && ReferenceEquals(draft, _builtFromDraft))
            return;

        _builtFromPublished = published;
        _builtFromDraft = draft;
        // No draft means the published collection is shown as it is, with no error.
        if (draft == null)
        {
            _collection = published;
            _error = null;
            return;
        }

        try
        {
            _collection = published.WithModel(draft);
            _error = null;
        }
        catch (Exception e)
        {
            // On failure the last good result is kept; the published collection is used only if
            // nothing has applied yet.
            if (_collection == null)
                _collection = published;
            _error = e.Message;
        }
    }

    ModelCollection? _fieldTypesFrom;
    readonly List<FieldType> _fieldTypes = [];

    /// <summary>
    ///     Every custom field type in the drafted collection, sorted by label and rebuilt only when the
    ///     collection changes.
    /// </summary>
    public List<FieldType> FieldTypes()
    {
        var collection = Collection;
        // Rebuilt only when Collection returns a different instance; callers share the same list
        // object.
        if (ReferenceEquals(_fieldTypesFrom, collection))
            return _fieldTypes;

        _fieldTypes.Clear();
        foreach (var model in collection.Models)
            foreach (var type in model.CustomFieldTypes)
                _fieldTypes.Add(type);
        _fieldTypes.Sort((a, b) => string.Compare(a.Label, b.Label, StringComparison.CurrentCultureIgnoreCase));

        _fieldTypesFrom = collection;
        return _fieldTypes;
    }
}
