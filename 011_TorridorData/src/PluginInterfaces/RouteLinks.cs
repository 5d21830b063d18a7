using System.Reflection;

namespace Torridor.Data.PluginInterfaces;

/// <summary>Marks a route parameter that names an object.</summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class RouteObjectAttribute : Attribute
{
}

/// <summary>Marks a route parameter that names a type.</summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class RouteTypeAttribute : Attribute
{
}

/// <summary>Marks a route parameter that carries a query.</summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class RouteQueryAttribute : Attribute
{
}

/// <summary>Names the condition a route needs to be opened, and the reason given when it does not hold.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public sealed class RouteGuardAttribute(string guard) : Attribute
{
  public string Guard { get; } = guard;

  public string Reason { get; init; } = "";
}

public static class RouteLinks
{
  /// <summary>The address a route points at.</summary>
  public static string Link(this IRoute route) =>
    RouteRecord.Of(route.GetType()).Link(route);
}

/// <summary>Describes a route type by its single public constructor: one template segment per parameter,
/// read from the matching property when writing a link and passed back to the constructor when
/// reading one; parameters missing from the URL take their defaults.</summary>
internal sealed class RouteRecord
{
  /// <summary>
  /// Weak keys let a route type be unloaded without this cache keeping its record alive.
  /// </summary>
  private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<System.Type, RouteRecord> Records
    = new();
  private readonly PropertyInfo[] _properties;
  private readonly RouteSegment[] _segments;
  private readonly ConstructorInfo _constructor;
  private readonly ParameterInfo[] _parameters;

  /// <summary>The route's path followed by one segment per constructor parameter, each marked with its
  /// kind and whether it is optional.</summary>
  public string Template { get; }

  private RouteRecord(Type type)
  {
    ConstructorInfo declaration;
    // Exactly one public constructor is required so that Read has a single target to invoke.
    if (typeof(IRoute).IsAssignableFrom(type)
      && type.GetConstructors() is { Length: 1 } constructors)
      declaration = constructors[0];
    else
      throw new InvalidDataException(
        $"Route '{type.FullName}' has to be an IRoute with one public constructor.");

    InterfaceMapping mapping = type.GetInterfaceMap(typeof(IRoute));
    // The path is found through the interface map, so an explicitly implemented static Path is
    // found too. It is invoked without an instance, which means it has to be static.
    string template = (string)mapping
      .TargetMethods[Array.IndexOf(mapping.InterfaceMethods, typeof(IRoute).GetProperty("Path")!.GetMethod)]
      .Invoke(null, null)!;

    _constructor = declaration;
    _parameters = declaration.GetParameters();
    _properties = new PropertyInfo[_parameters.Length];

    for (int index = 0; index < _parameters.Length; index++)
    {
      ParameterInfo parameter = _parameters[index];
      RouteParameterKind kind = KindOf(type, parameter);
      // The segment name is the parameter name with its first letter lowered, for example
      // "ObjectId" becomes "objectId".
      string name = char.ToLowerInvariant(parameter.Name![0]) + parameter.Name[1..];
      // Link reads each value from the property named exactly like the parameter, so a renamed
      // property breaks construction.
      _properties[index] = type.GetProperty(parameter.Name)
        ?? throw new InvalidDataException(
          $"Route '{type.FullName}': '{parameter.Name}' has no property of its own.");

      // For example, a defaulted Guid parameter named id gives "/{id:guid?}".
      template = $"{template}/{{{name}{kind switch
      {
        RouteParameterKind.Guid => ":guid",
        RouteParameterKind.Object => ":object",
        RouteParameterKind.Type => ":type",
        RouteParameterKind.Query => ":query",
        _ => "",
      }}{(parameter.HasDefaultValue ? "?" : "")}}}";
    }

    Template = template;
    // The parsed segments drive Read, so the order of parameters in the template must match the
    // constructor's order.
    _segments = RouteDeclaration.Parse(template);
  }

  /// <summary>The record for a route type, built the first time the server asks for one.</summary>
  public static RouteRecord Of(Type type) =>
    Records.GetValue(type, static t => new RouteRecord(t));

  /// <summary>The address this route points at: its template with every parameter filled from the
  /// matching property; an empty property leaves its parameter empty.</summary>
  public string Link(IRoute route)
  {
    // With no parameters, the template itself is the link.
    if (_parameters.Length == 0)
      return Template;

    string[] values = new string[_parameters.Length];
    for (int index = 0; index < _parameters.Length; index++)
      values[index] = _properties[index].GetValue(route)?.ToString() ?? "";

    return RouteDeclaration.Link(Template, values);
  }

  /// <summary>Reads a request's named values back into the route's own shape, in the declaration's own order.</summary>
  public IRoute Read((string Name, string Value)[] values)
  {
    object?[] arguments = new object?[_parameters.Length];

    // Literal segments are skipped, and the parameter counter advances only on parameter segments
    // so that it stays aligned with the constructor.
    for (int segment = 0, parameter = 0; segment < _segments.Length; segment++)
    {
      RouteSegment current = _segments[segment];
      if (!current.IsParameter)
        continue;

      // A missing name reads as empty text, which a defaulted parameter then fills with its
      // default.
      string text = Array.Find(values, x => x.Name == current.Text).Value ?? "";
      ParameterInfo info = _parameters[parameter];

      if (text.Length == 0 && info.HasDefaultValue)
        arguments[parameter] = info.DefaultValue;
      else if (current.Kind is RouteParameterKind.Text or RouteParameterKind.Query)
        arguments[parameter] = text;
      else
        arguments[parameter] = Guid.Parse(text);

      parameter++;
    }

    return (IRoute)_constructor.Invoke(arguments);
  }

  private static RouteParameterKind KindOf(Type type, ParameterInfo parameter)
  {
    bool isGuid = parameter.ParameterType == typeof(Guid) || parameter.ParameterType == typeof(Guid?);
    bool isText = parameter.ParameterType == typeof(string);
    RouteParameterKind kind =
      parameter.IsDefined(typeof(RouteObjectAttribute)) ? RouteParameterKind.Object :
      parameter.IsDefined(typeof(RouteTypeAttribute)) ? RouteParameterKind.Type :
      parameter.IsDefined(typeof(RouteQueryAttribute)) ? RouteParameterKind.Query :
      isGuid ? RouteParameterKind.Guid : RouteParameterKind.Text;
    // Text and query kinds need a string parameter; every other kind needs a Guid or a nullable
    // Guid.
    if (kind is RouteParameterKind.Text or RouteParameterKind.Query ? !isText : !isGuid)
      throw new InvalidDataException(
        $"Route '{type.FullName}': '{parameter.Name}' is a {parameter.ParameterType.Name}, which does not fit the {kind} kind.");
    return kind;
  }
}
