using System;
using Torridor.Data.Model;

namespace Torridor.Ui.Controls;

/// <summary>Lists some entities under their names with their icons, falling back to <see cref="Icons.Default"/>.</summary>
public readonly ref struct EntityDropDownSource(ReadOnlySpan<EntityDefinition> entities) : IDropDownSource<EntityDefinition>
{
	private readonly ReadOnlySpan<EntityDefinition> _entities = entities;

	public int Count => _entities.Length;
	public EntityDefinition this[int index] => _entities[index];

	/// <summary>
	/// Entities may lack an icon, unlike fields and plug-ins, hence the fallback.
	/// </summary>
	public GuiControls.DropDownItem Describe(EntityDefinition option) => new(option.Label, option.Icon ?? Icons.Default);
}
