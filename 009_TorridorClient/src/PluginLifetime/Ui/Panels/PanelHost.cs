using RalnoNia;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>
///   Hosts panels. When drawing a panel fails, an error view with details and a reload button is shown in its place.
/// </summary>
internal static class PanelHost
{
	public static void DrawPlaceholder(Gui gui, string text, string? detail = null)
	{
		using (EnteredLayoutNodeScope node = gui.Node(Size.Expand()).ContentAlign(0.5f).Gap(4).Enter())
		{
			gui.SetTextColor(in Colors.TextHint);
			gui.DrawText(text);

			if (detail is not null)
				gui.DrawText(detail);
		}
	}

	public static void Draw(Gui gui, IPanel? panel, bool focused, bool noBackground = false,
		int? scope = null, bool fitHeight = false)
	{
		// An empty node still takes up the space, so the surrounding layout keeps its shape.
		if (panel is null)
		{
			using EnteredLayoutNodeScope node = gui.Node(Size.Expand()).Enter();
			return;
		}

		using BeginEventScope _ = Systrace.BeginEvent("DrawPanelWithFallback");

		using DataScopeScope __ = gui.EnterDataScope(scope ?? panel.GetHashCode());

		// The failure record is kept per data scope, so each panel (or each explicit scope)
		// remembers its own exception across frames.
		PanelFailure failure = ScopedGui.Current.GetObj<PanelFailure>();

		// While an exception is stored, the panel is not drawn at all; only this error view
		// appears until Reload clears it.
		if (failure.Exception is { } failed)
		{
			using EnteredLayoutNodeScope node = gui.Node(Size.Expand()).ContentAlign(0.5f).Gap(8).Enter();

			if (!noBackground)
				gui.DrawBackgroundRect(in Colors.Surface);

			gui.SetTextFont(Fonts.FontMedium);
			gui.DrawText(UiText.PanelFailed);

			gui.SetTextFont(Fonts.FontRegular);
			gui.SetTextColor(in Colors.TextHint);
			gui.DrawText(failed.Message);

			using (EnteredLayoutNodeScope _3 = gui.Node().FlowX().Gap(8).Enter())
			{
				if (GuiControls.Button(gui, UiText.Details))
				{
					ScopedGui.Current.Alerts.ShowOkAlert(new SimpleAlertOptions
					{
						Icon = Icons.Error,
						Title = UiText.PanelFailed,
						BodyText = failed.ToString()
					});
				}

				if (GuiControls.Button(gui, UiText.Reload, primary: true))
				{
					// Dropping the failure causes the panel to be drawn once again
					failure.Exception = null;
				}
			}

			return;
		}

		// Exceptions from the layout node as well as from the panel's own drawing land in the
		// catch below.
		try
		{
			using EnteredLayoutNodeScope node = gui.Node().Width(Size.Expand()).Height(fitHeight ? Size.Fit : Size.Expand()).
				MaxHeight(Size.Expand()).Enter();

			if (!noBackground)
				gui.DrawBackgroundRect(in Colors.Surface);

			panel.DrawGui(gui, focused);
		}
		catch (Exception exception)
		{
			// The exception must not be propagated further; the panel is replaced by an error view instead.
			Logging.LogException(exception);

			ClientData.ShowNotification(UiText.TaskFailed(panel.GetTitle()), exception);

			// Storing the exception makes the next pass show the error view instead of calling the
			// panel again, so a failing panel does not throw every frame.
			failure.Exception = exception;
			// Without this extra pass the error view would wait for some other event before
			// replacing the half-drawn panel.
			gui.RequestPass("Error in panel");
		}
	}

	private sealed class PanelFailure
	{
		public Exception? Exception;
	}
}
