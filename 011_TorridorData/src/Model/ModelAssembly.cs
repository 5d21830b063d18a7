using Torridor.Data.PluginInterfaces;
using System.Reflection;

namespace Torridor.Data.Model;

/// <summary>
/// A .NET assembly that is an extension of a model.
/// </summary>
public sealed class ModelAssembly
{
	private string _modelKey;
	private Assembly _assembly;

	public ModelAssembly(string modelKey, Assembly assembly)
	{
		_modelKey = modelKey;
		_assembly = assembly;

		// The assembly is configured once, on the first access to Registered, and the result is
		// cached for every later call.
		_registered = new(() => SharedConfigureContext.Configure(_assembly));
	}

	/// <summary>
	/// Gets the key for the model.
	/// </summary>
	public string ModelKey => _modelKey;
	/// <summary>
	/// Gets the .NET assembly.
	/// </summary>
	public Assembly Assembly => _assembly;

	private readonly Lazy<SharedConfigureContext> _registered;
	/// <summary>
	/// Gets the shared configuration context containing everything reported by the assembly.
	/// </summary>
	public SharedConfigureContext Registered => _registered.Value;

	private WidgetDeclaration[] _widgets;
	/// <summary>
	/// Gets the widget types this assembly reports.
	/// </summary>
	public WidgetDeclaration[] Widgets => _widgets ?? (_widgets = Registered.Widgets.Select(x => x.Qualified(_modelKey)).ToArray());

	private RouteDeclaration[] _routes;
	/// <summary>
	/// Gets the route types this assembly reports.
	/// </summary>
	public RouteDeclaration[] Routes => _routes ?? (_routes = Registered.Routes.Select(x => x.Qualified(_modelKey)).ToArray());

	/// <summary>
	/// Gets the settings this assembly reports.
	/// </summary>
	public IReadOnlyList<SettingDeclaration> Settings => Registered.Settings;

	/// <summary>
	/// Gets the command types this assembly reports.
	/// </summary>
	public IReadOnlyList<CommandDeclaration> Commands => Registered.Commands;
}
