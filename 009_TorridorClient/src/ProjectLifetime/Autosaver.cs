using Torridor.Core;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Localization;
using Torridor.Diagnostics;
using Torridor.Ui;
using Torridor.Ui.Host;
using RalnoNia;

namespace Torridor.Client.ProjectLifetime;

/// <summary>Uploads pending edits after an idle interval (<see cref="IdleSave"/>), when keyboard focus moves, and on
/// request.</summary>
internal sealed class Autosaver {
    private static readonly TimeSpan IdleSave = TimeSpan.FromSeconds(5);

    private ProjectSync _sync;
    private NotificationList _notifications;
    private int _generation = -1;
    private int _seenVersion = -1;
    private long _changedAt;
    private int _failedVersion = -1;
    private int _waitForModel = -1;
    private bool _saving;
    private bool _saveNow;
    private bool _wakeScheduled;
    private nint _focused;
    private TaskCompletionSource<bool>? _saved;

    public Autosaver(ProjectSync sync, NotificationList notifications) {
        _sync = sync;
        _notifications = notifications;
    }

    /// <summary>Whether this session's edits can no longer upload.</summary>
    public bool HasFailed() => _sync.Session.HasChanges() && _sync.Session.ChangeVersion == _failedVersion;

    /// <summary>Requests a save when keyboard focus moves to another element.</summary>
    public unsafe void SaveOnFocusChange(Gui gui) {
        Interactable element = default;
        var focused = InteractableElementUtils.TryGetFocusedElement(gui, ref element) ? (nint)element.DataPtr->Key : 0;
        // Focus moving to no element (0) also counts as a change and requests a save.
        if (focused == _focused) return;
        _focused = focused;
        _saveNow = true;
    }

    /// <summary>Uploads this session's pending edits now and reports whether the server holds them. Resolves true at once
    /// when there are no pending edits; otherwise waits for the current save, or starts a new one. Resolves false once
    /// this session can no longer upload.</summary>
    public Task<bool> SavedAsync() {
        if (!_saving && !_sync.Session.HasChanges()) return Task.FromResult(true);
        if (_sync.State != ConnectionState.Open) return Task.FromResult(false);
        // Callers arriving before the save completes share one completion source.
        _saved ??= new TaskCompletionSource<bool>();
        var saved = _saved.Task;
        SaveNow();
        return saved;
    }

    /// <summary>Saves this session's pending edits as soon as possible, ahead of the idle timer.</summary>
    public void SaveNow() {
        _saveNow = true;
        Update();
    }

    public void Update() {
        var session = _sync.Session;
        // A new sync generation discards the failed version and any model wait left over from the
        // previous one.
        if (_generation != _sync.Generation) {
            _generation = _sync.Generation;
            _seenVersion = -1;
            _failedVersion = -1;
            _waitForModel = -1;
        }
        // Waiters fail here only when no save is running; a running save settles them in its
        // finally block.
        if (!_saving && _sync.State != ConnectionState.Open) {
            _saved?.TrySetResult(false);
            _saved = null;
        }
        // While waiting for the model, even a requested save holds, and _saveNow stays set until
        // it can run.
        if (_saving || _sync.State != ConnectionState.Open || _sync.Environment.ModelVersion < _waitForModel) return;
        if (!session.HasChanges() || session.ChangeVersion == _failedVersion) {
            // Nothing to upload: either everything is applied or this version already failed once. Retry only when new
            // edits arrive.
            _saveNow = false;
            _saved?.TrySetResult(!session.HasChanges());
            _saved = null;
            return;
        }
        // The idle timer restarts on each new ChangeVersion, so edits at 0 s and 3 s save at about
        // 8 s.
        if (session.ChangeVersion != _seenVersion) {
            _seenVersion = session.ChangeVersion;
            _changedAt = ClientData.Time.GetTimestamp();
        }
        var remaining = IdleSave - ClientData.Time.GetElapsedTime(_changedAt);
        if (_saveNow || remaining <= TimeSpan.Zero) Save(session, session.ChangeVersion);
        else if (!_wakeScheduled) {
            _wakeScheduled = true;
            WakeAfter(remaining);
        }
    }

    private void WakeAfter(TimeSpan delay) {
        var time = ClientData.Time;
        _sync.Context.RunAsync(async () => {
            // Delays on ClientData.Time, so that time provider governs the idle wait. Whole
            // milliseconds: a wait under one (a timer that fired a little early) ends at once and
            // wakes nothing, and the save would wait for input.
            await Task.Delay(TimeSpan.FromMilliseconds(Math.Ceiling(delay.TotalMilliseconds)), time);
            _wakeScheduled = false;
        });
    }

    private void Save(DbSession session, int version) {
        // Set before the upload starts so that another Update cannot begin a second save in the
        // meantime.
        _saving = true;
        _saveNow = false;
        _sync.Context.RunAsync(async () => {
            try {
                var result = await _sync.SaveAsync(session);
                if (result.Stale) {
                    // The change was stale; hold the edits until the local model has caught up, then save again.
                    _waitForModel = result.ModelVersion;
                } else if (!result.Success) {
                    // Only the version sent is marked. Later edits get a new ChangeVersion and are
                    // retried.
                    _failedVersion = version;
                } else if (result.DroppedEntryCount > 0) {
                    _notifications.Show(MessageSeverity.Warning, UiText.SavedButIncomplete,
                        UiText.EntriesDiscardedByServer(result.DroppedEntryCount));
                }
            } catch (Exception e) {
                Logging.LogException(e);
                // Retry after the next idle interval instead of hammering a failing save.
                _changedAt = ClientData.Time.GetTimestamp();
                _saved?.TrySetResult(false);
                _saved = null;
            } finally {
                _saving = false;
                // A pending waiter triggers another pass at once, which saves edits made during
                // the upload or settles the result.
                if (_saved is not null) SaveNow();
            }
        });
    }
}
