/*
 * Per-client GUI helpers reached through ClientInstance.Current: a context menu, overlays, alerts,
 * and objects kept across passes. StoreList and GetObj key an object by the address of a one-byte
 * allocation from GUI storage. When the same address recurs with a matching type, last pass's
 * object is reused; either way it is recorded for this pass. ResetPass runs between passes, so
 * only objects requested in the previous pass can be reused.
 */
using System;
using System.Collections.Generic;
using RalnoNia;
using Torridor.Ui.Controls;

namespace Torridor.Ui.Host;

public sealed class ScopedGui
{
    private readonly Gui _gui;
    internal readonly ContextMenu ContextMenu;
    public readonly Overlays Overlays = new();
    internal readonly Alerts Alerts = new();

    public static ScopedGui Current
    {
        get => ClientInstance.Current.ScopedGui;
        set => ClientInstance.Current.ScopedGui = value;
    }

    public ScopedGui(ManagedGui managedGui)
    {
        _gui = managedGui.gui;
        ContextMenu = new ContextMenu(managedGui);
    }

    public List<T> StoreList<T>() => StoreList<T>(out _);

    public unsafe List<T> StoreList<T>(out bool isNew)
    {
        // Reuse depends on the storage giving the same address on the next pass. Otherwise a new
        // list is created.
        var ptr = (nint)_gui.Storage.GetArrayPtr<byte>(1);
        if (lastFrameStorage.TryGetValue(ptr, out var list) && list is List<T> listT)
        {
            // Dictionary.Add throws if the same address is requested twice in one pass.
            thisFrameStorage.Add(ptr, list);
            isNew = false;
            return listT;
        }

        var newList = new List<T>();
        isNew = true;
        thisFrameStorage.Add(ptr, newList);
        return newList;
    }

    public T GetObj<T>() where T : class, new() => GetObj<T>(out _);

    public unsafe T GetObj<T>(out bool isNew) where T : class, new()
    {
        var ptr = (nint)_gui.Storage.GetArrayPtr<byte>(1);
        if (lastFrameStorage.TryGetValue(ptr, out var obj) && obj.GetType() == typeof(T))
        {
            thisFrameStorage.Add(ptr, obj);
            isNew = false;
            return (T)obj;
        }

        var newObj = new T();
        thisFrameStorage.Add(ptr, newObj);
        isNew = true;
        return newObj;
    }

    private Dictionary<nint, object> thisFrameStorage = new();
    private Dictionary<nint, object> lastFrameStorage = new();

    public void ResetPass()
    {
        // Swapping reuses both dictionaries: this pass's entries become the lookup set, and the
        // old set is cleared to collect the next pass.
        var temp = lastFrameStorage;
        lastFrameStorage = thisFrameStorage;
        thisFrameStorage = temp;
        thisFrameStorage.Clear();
    }
}
