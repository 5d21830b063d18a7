/*
 * Saves the workspace split tree and sidebar order to a per-project JSON file in the device store,
 * and rebuilds them from it. Save walks the SplitItem tree depth-first, recording each panel's tab
 * state or each split's children, ratio and axis, then writes in the background. Read gives null
 * when there is no file name, no file, unparseable JSON or another version. The restore methods
 * turn saved parts back into live objects, filling in for missing or out-of-range data.
 */
using System.Text.Json;
using RalnoNia;
using Torridor.Client.AppLifetime;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.Shared.Ui;
using Torridor.Data;
using Torridor.Ui;

namespace Torridor.Client.ProjectLifetime.Ui;

internal static class UiStateFile
{
    /// <summary>
    /// Read keeps only states stamped with this version; any other version is dropped as if no file
    /// existed.
    /// </summary>
    const int RelativeLinks = 1;

    static string? FileName(ProjectScope projectScope)
    {
        // Without account keys there is no file name, so Read returns null and Save writes
        // nothing.
        return projectScope.AppScope.Directory.AccountKeys is { } accountKeys
            ? accountKeys + "uiState." + projectScope.ProjectId + ".json"
            : null;
    }

    public static SerializedUiState? Read(ProjectScope projectScope)
    {
        var fileName = FileName(projectScope);
        var json = fileName is not null ? projectScope.AppScope.DeviceStore.Read(fileName) : null;
        if (json is null) return null;

        var (state, error) = SafeJson.Deserialize(json, ClientJsonContext.Default.SerializedUiState);
        // Only a parse failure is reported; a missing file already returned null silently above.
        if (state is null)
            projectScope.Notifications.Show(MessageSeverity.Error, UiText.FailedToRestore(fileName!), error);
        return state is { Version: RelativeLinks } ? state : null;
    }

    public static void Save(ProjectScope projectScope)
    {
        var fileName = FileName(projectScope);
        if (fileName is null) return;
        var state = new SerializedUiState
        {
            Version = RelativeLinks,
            Root = CaptureSplitItem(projectScope.Workspace.Root),
            Sidebar = CaptureSidebar(projectScope.Sidebar),
        };
        var json = JsonSerializer.Serialize(state, ClientJsonContext.Default.SerializedUiState);

        var appScope = projectScope.AppScope;
        // The continuation runs on the default scheduler, so the error notification is posted to
        // the main thread rather than shown from there.
        projectScope.AppScope.DeviceStore.WriteInBackground(fileName, json).ContinueWith(done =>
        {
            var error = done.Result;
            if (error is null) return;
            appScope.MainThread.Post(_ => appScope.Notifications.Show(
                MessageSeverity.Error, UiText.FailedToWriteFile(fileName), error), null);
        }, TaskScheduler.Default);
    }

    static SerializedSplitItem CaptureSplitItem(SplitItem splitItem)
    {
        if (splitItem.TabPanel is { } tabPanel)
            return new SerializedSplitItem { Tabs = tabPanel.CaptureState() };
        var split = splitItem.Split!;
        // Recording the ratio as saved lets Workspace.PollChanges stop counting this ratio as a
        // change until it moves again.
        split.SavedRatio = split.SplitState.Ratio;
        return new SerializedSplitItem
        {
            Split = new SerializedSplit
            {
                First = CaptureSplitItem(split.First),
                Second = CaptureSplitItem(split.Second),
                Ratio = split.SplitState.Ratio,
                Vertical = split.Axis == Axis.Vertical,
            },
        };
    }

    public static SplitItem RestoreSplitItem(SerializedSplitItem state, ProjectScope projectScope)
    {
        if (state.Tabs is { } tabs)
            return SplitItem.ForTabPanel(new TabPanel(projectScope, tabs));

        // A split missing either child becomes a single panel with a new tab instead of failing.
        if (state.Split is not { First: { } first, Second: { } second })
            return SplitItem.ForTabPanel(new TabPanel(projectScope, [NewTabPanel.Uri]));

        const float defaultRatio = 0.5f;
        // A ratio outside the open range (0, 1), such as 0 or 1.2, becomes 0.5; all three ratio
        // fields start equal, so the restored split doesn't count as changed.
        var ratio = state.Split.Ratio is > 0 and < 1 ? state.Split.Ratio : defaultRatio;
        return SplitItem.ForSplit(new Split
        {
            First = RestoreSplitItem(first, projectScope),
            Second = RestoreSplitItem(second, projectScope),
            Axis = state.Split.Vertical ? Axis.Vertical : Axis.Horizontal,
            SplitState = new ResizableSplitState(ratio),
            SavedRatio = ratio,
            PreviousRatio = ratio,
        });
    }

    static SerializedSidebar CaptureSidebar(Sidebar sidebar)
    {
        return new SerializedSidebar
        {
            PanelUrisInOrder = sidebar.Entries.Select(x => x.Uri).ToArray(),
            ActivePanelUri = sidebar.Active?.Uri,
        };
    }

    public static void RestoreSidebar(Sidebar sidebar, SerializedSidebar state)
    {
        var ordered = new List<SidePanelEntry>(sidebar.Entries.Count);
        foreach (var uri in state.PanelUrisInOrder)
        {
            // Matching ignores case and skips entries already placed, so no entry is placed twice;
            // URIs with no entry are dropped.
            var entry = sidebar.Entries.FirstOrDefault(x => !ordered.Contains(x) && string.Equals(x.Uri, uri, StringComparison.InvariantCultureIgnoreCase));
            if (entry is not null)
                ordered.Add(entry);
        }

        // Entries the file doesn't name follow the saved ones in their current order.
        foreach (var entry in sidebar.Entries)
            if (!ordered.Contains(entry))
                ordered.Add(entry);

        sidebar.Entries = ordered;
        // An active URI that matches no entry leaves no panel active.
        sidebar.Active = state.ActivePanelUri is null
            ? null
            : sidebar.Entries.FirstOrDefault(x => string.Equals(x.Uri, state.ActivePanelUri, StringComparison.InvariantCultureIgnoreCase));
    }
}
