/*
 * Imports a chosen JSON file into a fresh editing session from the project's sync layer. It shows
 * the import issues and the names of the changed objects, and saves that session on request.
 * Picking another file or clearing the picker disposes the current session first.
 */
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.BaseModel.Routes;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Client.Shared.Ui;
using Torridor.Data.PluginInterfaces;
using System.Text;
using static Torridor.Ui.UiText;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>Previews a JSON dump file in a working session and saves it into the project — Dispose discards the
/// working session so cancelling drops the changes.</summary>
internal class ImportDumpPanel(ProjectScope projectScope) : IPanel, IDisposable {
	private readonly string _link = RouteLinks.Link(new ImportDumpRoute());
	private DbSession? _dbSession;
	private string[]? _errors;

	public void DrawGui(Gui gui, bool focused) {
		var picker = gui.FilePicker();
		if (picker.Changed) {
			_dbSession?.Dispose();
			if (picker.Value.File is { } file) {
				_dbSession = projectScope.Sync.Edit();
				// File bytes are decoded as UTF-8, and each import issue becomes a string for
				// DrawErrors.
				_errors = JsonDump.Import(_dbSession, Encoding.UTF8.GetString(file.Bytes))
					.Issues
					.Select(x => x.ToString())
					.ToArray();
			}
			else {
				_dbSession = null;
				_errors = null;
			}
		}

		var _ = gui.Button($"{Preview}");
		gui.DrawErrors(_errors);
		if (_dbSession is { } dbSession) {
			foreach (var changedObjId in dbSession.EnumerateChangedObjs()) {
				var obj = dbSession.GetObjFromGuid<RootEntity>(changedObjId).OrThrow();
				gui.DrawText(obj.DisplayName);
			}
		}

		if (gui.Button($"{Save}", primary: true, loading: _dbSession == null)) {
			// The popup closes only after a successful save; on failure, the panel and its session
			// stay open.
			Saver.StartSave(_dbSession, projectScope, isSuccess => {
				if (isSuccess) {
					projectScope.PluginScope.Popups.Close(this);
				}
			});
		}
	}

	public string GetTitle() => $"{ImportDump}";
	public string GetUri() => _link;

	public void Dispose() {
		_dbSession?.Dispose();
	}
}
