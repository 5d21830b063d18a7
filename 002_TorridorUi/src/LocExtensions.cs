using System.Runtime.CompilerServices;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;

namespace Torridor.Ui;

/// <summary>
/// Display-name lookups that prefer a localized value and fall back to the definition's default name.
/// </summary>
public static class LocExtensions
{
	/// <summary>
	/// Passing null as the key leaves the lookup to the item itself, with DefaultName as the
	/// fallback.
	/// </summary>
	extension(ILabeled item)
	{
		/// <summary>
		/// The display label of any labeled definition, falling back to its default name.
		/// </summary>
		public string Label => Loc.Label(item, null, item.DefaultName);
	}

	extension(FieldType fieldType)
	{
		/// <summary>
		/// The display name of a value type, looked up under its model's key and falling back to the
		/// value's own name.
		/// </summary>
		public string Label => Loc.Named(fieldType.Model.Key.AsSpan(), fieldType.Name);
	}

	/// <summary>
	/// The text of a validation message, with its <c>{field}</c> reference filled in with the
	/// referenced field's display label (falling back to <see cref="UiText.ThisField"/> when unknown).
	/// </summary>
	public static Text Text(this ValidationMessage message, ModelCollection? model = null)
	{
		// With no referenced field, the message is returned without its field reference filled in.
		if (message.FieldGuid is not Guid guid)
			return message.Message;

		// Both a missing model and an unresolved id fall back to the generic ThisField wording.
		return message.Message.With("field", model is not null && model.TryGetById(guid, out IField? field) ? ((ILabeled)field).Label : UiText.ThisField);
	}
}
