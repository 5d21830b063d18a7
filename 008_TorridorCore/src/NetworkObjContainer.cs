using System;
using System.Collections.Generic;
using MessagePack;
using Torridor.Data;
using static Torridor.Data.DatabaseLayer;

namespace Torridor.Core;

/// <summary>
/// The MessagePack transport container for network object reads: the serialized object data,
/// the ids and <see cref="AccessLevel"/> values of the matched objects, the ids that were not
/// found and, optionally, creation targets, per-object field levels and runnable commands.
/// </summary>
[MessagePackResolver]
public record struct NetworkObjContainer(
	[property: Key(0), Required] byte[] Data,
	[property: Key(1), Required] Guid[] AccessIds,
	[property: Key(2), Required] AccessLevel[] AccessLevels,
	[property: Key(3), Required] Guid[] NotFound,
	[property: Key(4)] Guid[]? CreateTargets = null,
	[property: Key(5)] Dictionary<Guid, FieldLevel[]>? FieldLevels = null,
	[property: Key(6)] string[]? RunnableCommands = null);

/// <summary>
/// A named text file handed to plugins. The integer keys set the serialized positions of Name and
/// Content, so new fields need new key numbers rather than reuse of 0 or 1, or peers will misread
/// older payloads.
/// </summary>
[MessagePackResolver]
public record struct PluginTextFile([property: Key(0)] string Name, [property: Key(1)] string Content);
