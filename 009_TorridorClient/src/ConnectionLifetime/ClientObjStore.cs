using System;
using System.Collections.Generic;
using System.Linq;
using Torridor.Data;
using Torridor.Ui.Host;

using Torridor.Core;

namespace Torridor.Client.ConnectionLifetime;

/// <summary>
/// <para>Fetches objects the client asks for during a pass, in a single request per frame.
/// <see cref="Request"/> is cheap and can be called for the same object repeatedly - the first
/// call sends a request, the rest are ignored until the response arrives - apart from which
/// nothing happens until <see cref="BeforeFirstPassOfFrame"/>, which the first request also posts.</para>
/// </summary>
sealed class ClientObjStore(ScopeSynchronizationContext context, IServerProcedures server) : IObjectFetcher
{
    private readonly HashSet<Guid> _requestedThisFrame = [];
    private readonly HashSet<Guid> _pending = [];

    /// <summary>
    /// <para>Sends a single fetch request for every object asked for since the previous pass,
    /// if there are any. Intended to be called before the first pass of each frame.</para>
    /// </summary>
    public void BeforeFirstPassOfFrame()
    {
        // The set is copied before being cleared, so the async fetch keeps its own list of ids.
        if (_requestedThisFrame.Count > 0)
        {
            var objIds = _requestedThisFrame.ToArray();
            // Marked pending before the fetch starts, so Request calls that come before the
            // response are dropped.
            _pending.UnionWith(objIds);
            context.RunAsync(async () =>
            {
                try
                {
                    await server.GetObjData(objIds);
                }
                finally
                {
                    // Whether it succeeded or not, the objects can be asked for again.
                    _pending.ExceptWith(objIds);
                }
            });
        }

        // Cleared on every call, including when nothing was asked for.
        _requestedThisFrame.Clear();
    }

    /// <summary>
    /// <para>Asks for an object this frame. The caller gets nothing back: the request is
    /// batched with anything else asked of this frame.</para>
    /// </summary>
    public void Request(Guid objId)
    {
        // Asking again before the last answer comes back would send the same fetch twice.
        // The first one asked for also sends them once the pass is over: a frame that showed nothing
        // new waits for input before the next.
        if (!_pending.Contains(objId) && _requestedThisFrame.Add(objId) && _requestedThisFrame.Count == 1)
            context.Post(_ => BeforeFirstPassOfFrame(), null);
    }
}
