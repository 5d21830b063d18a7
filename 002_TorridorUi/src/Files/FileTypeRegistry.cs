using System;
using System.Collections.Generic;
using Torridor.BaseModel.Files;

namespace Torridor.Ui.Files;

internal sealed class FileTypeRegistry
{
    /// <summary>
    /// Alternate lookups allow span keys so media types can be looked up without allocating
    /// strings.
    /// </summary>
    private readonly Dictionary<string, IFileType>.AlternateLookup<ReadOnlySpan<char>> _byMediaType;

    private readonly Dictionary<string, IFileTypeUi>.AlternateLookup<ReadOnlySpan<char>> _uis;

    public FileTypeRegistry(List<IFileType> types, Dictionary<string, IFileTypeUi> uis)
    {
        var byMediaType = new Dictionary<string, IFileType>();
        foreach (var type in types)
            byMediaType[type.MediaType] = type;
        _byMediaType = byMediaType.GetAlternateLookup<ReadOnlySpan<char>>();
        // Copied so later changes to the caller's dictionary don't affect the registry.
        _uis = new Dictionary<string, IFileTypeUi>(uis).GetAlternateLookup<ReadOnlySpan<char>>();
    }

    /// <summary>The registered type of a media type; null for one no plugin registered.</summary>
    public IFileType? Of(ReadOnlySpan<char> mediaType) => _byMediaType.TryGetValue(mediaType, out var type) ? type : null;

    /// <summary>The preview UI of a media type; null when none is registered.</summary>
    public IFileTypeUi? UiOf(ReadOnlySpan<char> mediaType) => _uis.TryGetValue(mediaType, out var ui) ? ui : null;
}
