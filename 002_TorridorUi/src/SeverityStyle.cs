using System.Runtime.CompilerServices;

namespace Torridor.Ui;

/// <summary>
/// The visual treatment for a <see cref="MessageSeverity"/> or a
/// <see cref="Torridor.Data.PluginInterfaces.Severity"/>: the icon and the background, hover, border, and
/// text palette slots it draws in.
/// </summary>
public readonly record struct SeverityStyle(string Icon, RalnoNia.PgColor Background, RalnoNia.PgColor HoverBackground, RalnoNia.PgColor Border, RalnoNia.PgColor Text)
{
	/// <summary>
	/// The treatment of a message of the specified severity. Any other value is shown as information.
	/// </summary>
	public static SeverityStyle Of(MessageSeverity severity)
	{
		// Success reuses its tint for the border, having no separate border slot.
		return severity switch
		{
			MessageSeverity.Success => new SeverityStyle(Icons.Success, Colors.SuccessSubtle, Colors.SuccessTint, Colors.SuccessTint, Colors.SuccessText),
			MessageSeverity.Warning => new SeverityStyle(Icons.Warning, Colors.WarningSubtle, Colors.WarningTint, Colors.WarningBorder, Colors.WarningText),
			MessageSeverity.Error => new SeverityStyle(Icons.Error, Colors.ErrorSubtle, Colors.ErrorTint, Colors.ErrorBorder, Colors.ErrorText),
			_ => new SeverityStyle(Icons.Info, Colors.AccentFaint, Colors.AccentSubtle, Colors.AccentBorder, Colors.AccentText),
		};
	}

	/// <summary>
	/// The treatment of a validation message of the specified severity.
	/// </summary>
	public static SeverityStyle Of(Torridor.Data.PluginInterfaces.Severity validationSeverity)
	{
		// Validation severities are mapped onto message severities, so both kinds draw in the same
		// styles; any severity other than Warning or Error is drawn as Info.
		return Of(validationSeverity switch
		{
			Torridor.Data.PluginInterfaces.Severity.Warning => MessageSeverity.Warning,
			Torridor.Data.PluginInterfaces.Severity.Error => MessageSeverity.Error,
			_ => MessageSeverity.Info,
		});
	}
}
