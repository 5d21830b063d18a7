/*
 * Shows the detail view of one root entity, identified by id, in a tab. The icon, title and body
 * each look the object up in the session on every call, so they follow its loading, missing,
 * no-access or present state. The detail layout is built on the first draw that finds the object,
 * and field-focus requests that arrive before then are held until that draw. ShowInPlace lets
 * links to objects within this one reuse the tab, and disposing the panel disposes the layout.
 */
using System;
using RalnoNia;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.PluginLifetime.Ui.Panels.Objects;
using Torridor.Core;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Controls;
using IPanel=Torridor.Ui.IPanel;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal class ObjectDetailPanel : IPanel, IDisposable
{
	public readonly Guid ObjId;
	private readonly ProjectScope _projectScope;
	/// <summary>
	/// Stays null until the object is first found present while drawing; after that the same layout
	/// is kept for the panel's lifetime.
	/// </summary>
	private ObjDetailLayout? _objDetailLayout;
	/// <summary>
	/// A field id waiting for the layout to exist; it is applied and cleared on the next draw that
	/// has a layout.
	/// </summary>
	private Guid? _pendingFocusField;
	private readonly string _link;

	public ObjectDetailPanel(Guid objId, ProjectScope projectScope)
	{
		ObjId = objId;
		_link = RouteLinks.Link(new DetailRoute(objId));
		_projectScope = projectScope;
	}

	public ObjectDetailPanel(RootEntity obj, ProjectScope projectScope) : this(obj.ObjId, projectScope)
	{
	}

	public bool BreadcrumbContains(Guid obj)
	{
		// Returns false before the layout exists, as there are no breadcrumbs yet.
		return _objDetailLayout?._breadcrumbs is {} breadcrumbs && breadcrumbs.AsSpan().Contains(obj);
	}

	public void DrawIcon(Gui gui, float size)
	{
		var lookup = _projectScope.Sync.Session.LookupObj<RootEntity>(ObjId);
		if (lookup.Presence == ObjPresence.Present)
		{
			GuiControls.DrawObjectIcon(gui, lookup.Value, size);
		}
		else
		{
			GuiControls.DrawGlyphIcon(gui, Icons.Default, size);
		}
	}

	public string GetIcon()
	{
		var (presence, value) = _projectScope.Sync.Session.LookupObj<RootEntity>(ObjId);
		
		return presence switch
		{
			ObjPresence.Present => value.GetEntityDefinition().Icon ?? Icons.Default,
			_ => Icons.Default,
		};
	}

	public string GetTitle()
	{
		var (presence, value) = _projectScope.Sync.Session.LookupObj<RootEntity>(ObjId);
		return presence switch
		{
			ObjPresence.Loading => UiText.LoadingDots,
			ObjPresence.Present => value.DisplayName,
			ObjPresence.NotFound => UiText.ObjNotFound,
			ObjPresence.NoAccess => UiText.NoAccess,
			_ => throw new ArgumentOutOfRangeException(),
		};
	}

	public void DrawGui(Gui gui, bool focused)
	{
		using var margin = gui.Node(Size.Expand()).Padding(10).Enter();

		var (presence, value) = _projectScope.Sync.Session.LookupObj<RootEntity>(ObjId);
		if (presence == ObjPresence.Loading)
		{
			gui.DrawText(UiText.LoadingDots);
			return;
		}
		if (presence == ObjPresence.NotFound)
		{
			gui.DrawText(UiText.ObjectNotFoundId(ObjId));
			return;
		}
		if (presence == ObjPresence.NoAccess)
		{
			gui.DrawText(UiText.NoAccessToObjectHelp);
			return;
		}
		
		// Built only once, from the value seen on this first present draw; later draws reuse it
		// even though the lookup runs again.
		_objDetailLayout ??= new(value, _projectScope, _projectScope.Session);
		// The pending focus is applied before Draw so the field is brought into view on the same
		// frame the layout first appears.
		if (_pendingFocusField is {} fieldId)
		{
			_objDetailLayout.TryFocusField(fieldId);
			_pendingFocusField = null;
		}
		_objDetailLayout.Draw(gui);
	}

	public string GetUri() => _link;

	public void ApplyParameters(UriParameters parameters)
	{
		// A linked or notification-opened tab can ask to scroll a field into view.
		if (parameters.TryGetGuid("field", out var fieldId))
		{
			TryFocusField(fieldId);
		}
	}

	public bool ShowInPlace(string uri)
	{
		// Opening something you are standing inside lands here instead of opening a second tab:
		// the target is a descendant, or it is the object owning the context you followed.
		if (PanelUri.Target(_projectScope.PluginScope.PanelRoutes, uri) is {Item1: {} route, Item2: {} targetObj} && route.Is<DetailRoute>())
		{
			var lookup = _projectScope.Session.LookupObj<RootEntity>(targetObj);
			// Either the target's breadcrumb chain passes through this object, or the target is
			// already on this layout's breadcrumb trail.
			if (lookup.Presence == ObjPresence.Present && (BreadcrumbHelper.ChainExistsThatGoesThrough(lookup.Value, ObjId) || BreadcrumbContains(targetObj)))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>Scrolls the field into view, or remembers it until the layout exists.</summary>
	public bool TryFocusField(Guid fieldId)
	{
		if (_objDetailLayout == null)
		{
			_pendingFocusField = fieldId;
			// Reports success when the layout does not exist yet, since the request is only stored
			// and cannot fail until it is applied.
			return true;
		}
		return _objDetailLayout.TryFocusField(fieldId);
	}

	public void Dispose()
	{
		// The layout may never have been built if the object was not present on any draw, hence
		// the null check.
		_objDetailLayout?.Dispose();
	}
}
