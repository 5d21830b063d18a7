using Torridor.Data.PluginInterfaces;
using System.Reflection;

namespace Torridor.Data.Model;

/// <summary>
/// Resolves the code contributed by the assemblies loaded for a model: field type definitions, CLR types,
/// widgets, routes, settings and commands.
/// </summary>
internal interface IModelCodeResolver
{
	/// <summary>
	/// Every field type definition contributed by a model, across all its assemblies.
	/// </summary>
	/// <returns>The field type definitions reported by the model's assemblies.</returns>
	IReadOnlyList<FieldTypeDefinition> FieldTypes(string modelKey);

	/// <summary>
	/// Resolves a fully-qualified CLR type name, or returns <see langword="null"/> if the type can't be found.
	/// </summary>
	Type Resolve(string modelKey, string fullyQualifiedName);

	/// <summary>
	/// Every widget this model declares across all its assemblies.
	/// </summary>
	IReadOnlyList<WidgetDeclaration> Widgets(string modelKey) => [];

	/// <summary>
	/// Every route this model declares across all its assemblies.
	/// </summary>
	IReadOnlyList<RouteDeclaration> Routes(string modelKey) => [];

	/// <summary>
	/// Every setting this model declares across all its assemblies.
	/// </summary>
	/// <param name="modelKey">The key of the model.</param>
	IReadOnlyList<SettingDeclaration> Settings(string modelKey) => [];

	/// <summary>
	/// Every command this model declares across all its assemblies.
	/// </summary>
	/// <param name="modelKey">The key of the model.</param>
	IReadOnlyList<CommandDeclaration> Commands(string modelKey) => [];

	/// <summary>
	/// A stand-in for a field type this model doesn't declare, or <see langword="null"/> if the resolver
	/// can't represent unknown types (the default).
	/// </summary>
	IFieldType? CreateUndeclaredStandIn(string fullKey) => null;
}

/// <summary>
/// An <see cref="IModelCodeResolver"/> over the assemblies loaded for models.
/// </summary>
/// <remarks>
/// Type names are looked up in each of the given assemblies first and then through <see cref="Type.GetType(string, bool)"/>.
/// </remarks>
/// <param name="assemblies">The model assemblies to resolve within.</param>
/// <param name="unavailableStandIns">Whether <see cref="UnavailableFieldType"/> stand-ins are created for field types
/// a model doesn't declare. When <see langword="false"/> (the default), no stand-in is created.</param>
internal sealed class AssemblyModelCodeResolver(IReadOnlyList<ModelAssembly> assemblies, bool unavailableStandIns = false) : IModelCodeResolver
{
	/// <summary>
	/// An instance of this class with a single model assembly, without stand-ins.
	/// </summary>
	public AssemblyModelCodeResolver(ModelAssembly assembly) : this([assembly], unavailableStandIns: false) { }

	public IReadOnlyList<FieldTypeDefinition> FieldTypes(string modelKey)
	{
		// Only assemblies whose ModelKey matches exactly under ordinal string equality contribute,
		// and an unknown key yields an empty array. The definitions are kept in assembly order
		// without removing duplicates.
		return assemblies
			.Where(x => x.ModelKey == modelKey)
			.SelectMany(x => x.Registered.FieldTypes)
			.ToArray()
			;
	}

	/// <summary>
	/// The widgets are taken already qualified with the model key by ModelAssembly and are
	/// concatenated in assembly order.
	/// </summary>
	public IReadOnlyList<WidgetDeclaration> Widgets(string modelKey)
	{
		return assemblies
			.Where(x => x.ModelKey == modelKey)
			.SelectMany(x => x.Widgets)
			.ToArray()
			;
	}

	/// <summary>
	/// The routes are taken already qualified, like the widgets, and are concatenated in assembly
	/// order.
	/// </summary>
	public IReadOnlyList<RouteDeclaration> Routes(string modelKey)
	{
		return assemblies
			.Where(x => x.ModelKey == modelKey)
			.SelectMany(x => x.Routes)
			.ToArray()
			;
	}

	public IReadOnlyList<SettingDeclaration> Settings(string modelKey)
	{
		return assemblies
			.Where(x => x.ModelKey == modelKey)
			.SelectMany(x => x.Settings)
			.ToArray()
			;
	}

	public IReadOnlyList<CommandDeclaration> Commands(string modelKey)
	{
		return assemblies
			.Where(x => x.ModelKey == modelKey)
			.SelectMany(x => x.Commands)
			.ToArray()
			;
	}

	public Type Resolve(string modelKey, string fullyQualifiedName)
	{
		foreach (var modelAssembly in assemblies)
		{
			// The loaded assemblies are checked in list order and the first match wins, so if two
			// assemblies define the same name, the earlier one takes precedence. The modelKey
			// argument is not used to narrow the search.
			var type = modelAssembly.Assembly.GetType(fullyQualifiedName, throwOnError: false);
			if (type is not null) return type;
		}

		// If no model assembly has the type, Type.GetType is tried as a fallback; with
		// throwOnError false it returns null instead of throwing.
		return Type.GetType(fullyQualifiedName, throwOnError: false);
	}

	public IFieldType? CreateUndeclaredStandIn(string fullKey)
		=> unavailableStandIns ? new UnavailableFieldType(fullKey) : null;
}
