/*
 * Holds small host services that the UI shares. ManagedGui queues callbacks to run after the
 * current frame, each under the SynchronizationContext that was current when it was queued.
 * NotificationList keeps notifications and activities and folds repeats of the same notification
 * into a counter. Overlay pairs an id and a draw function with an open flag that only closes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RalnoNia;

namespace Torridor.Ui.Host;

public class ManagedGui
{
    /// <summary>
    /// Each callback keeps the context that was current when it was queued, or null if there was
    /// none.
    /// </summary>
    public List<(Action Callback, SynchronizationContext? Context)> afterFrameCallbacks = new();
    public readonly Gui gui;

    public ManagedGui(Gui gui)
    {
        this.gui = gui;
    }

    /// <summary>
    /// Falls back to the ambient TaskScheduler.Current when the client instance supplies no
    /// scheduler.
    /// </summary>
    public static TaskScheduler ContinuationScheduler =>
        ClientInstance.Current.TaskScheduler ?? TaskScheduler.Current;

    public void RunAfterFrame(Action callback)
    {
        afterFrameCallbacks.Add((callback, SynchronizationContext.Current));
    }

    public bool AfterFrameCallbacks()
    {
        if (afterFrameCallbacks.Count == 0)
            return false;

        // Copying and then clearing means callbacks queued by a running callback land in the
        // emptied list and run on the next call, not in this loop.
        var pending = afterFrameCallbacks.ToArray();
        afterFrameCallbacks.Clear();
        var previous = SynchronizationContext.Current;
        foreach (var (callback, context) in pending)
        {
            // Callbacks whose scope has ended are skipped.
            if (context is ScopeSynchronizationContext { IsAlive: false })
                continue;
            // Callbacks queued with no context run under the caller's context, and the finally
            // restores it even if a callback throws.
            SynchronizationContext.SetSynchronizationContext(context ?? previous);
            try
            {
                callback();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
        // Returns true whenever callbacks were pending, even if every one was skipped.
        return true;
    }
}

public readonly record struct NotificationAction(string Label, Action Execute);

public sealed class NotificationList
{
    public readonly List<Notification> Items = new();
    public readonly List<Activity> Activities = new();

    /// <summary>
    /// Activities and notifications draw ids from this one counter, so ids start at 1 and rise
    /// across both.
    /// </summary>
    private int _nextId;

    public Activity StartActivity(string title, string icon)
    {
        var activity = new Activity(++_nextId, title, icon);
        Activities.Add(activity);
        return activity;
    }

    public void Show(MessageSeverity severity, string title, string description, string? detail = null, string? icon = null, NotificationAction? action = null)
    {
        // A notification matching an existing one in severity, title and description is merged
        // into it. A third identical Show gives Count 3 and CountText "×3". Detail and action are
        // replaced only by non-null values.
        for (var i = 0; i < Items.Count; i++)
        {
            var notification = Items[i];
            if (notification.Severity != severity || notification.Title != title || notification.Description != description)
                continue;
            notification.Count++;
            notification.CountText = $"×{notification.Count}";
            notification.Detail = detail ?? notification.Detail;
            notification.Action = action ?? notification.Action;
            notification.TimeStamp = ClientData.Time.GetTimestamp();
            Items[i] = notification;
            return;
        }

        // A first occurrence has an empty CountText, so no counter shows, and an empty Detail when
        // none is given.
        Items.Add(new()
        {
            Severity = severity,
            Title = title,
            Description = description,
            Detail = detail ?? "",
            Icon = icon,
            Count = 1,
            CountText = "",
            Id = ++_nextId,
            TimeStamp = ClientData.Time.GetTimestamp(),
            Action = action
        });
    }

    public void ShowException(string title, Exception exception)
    {
        // A null exception gives the no-details text as the description and a null detail.
        Show(MessageSeverity.Error, title, exception?.Message ?? UiText.NoDetailsAvailable, exception?.ToString());
    }
}

public sealed class Overlay
{
    internal readonly int Id;
    internal readonly Func<Gui, bool> DrawFunc;

    /// <summary>
    /// Starts open, and Close is the only thing that changes it.
    /// </summary>
    public bool IsOpen { get; private set; } = true;

    internal Overlay(int id, Func<Gui, bool> draw)
    {
        Id = id;
        DrawFunc = draw;
    }

    public void Close()
    {
        IsOpen = false;
    }
}
