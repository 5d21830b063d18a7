using global::MessagePack;
using global::MessagePack.Formatters;
using global::System;
using global::System.Buffers;
using global::System.Collections.Generic;

namespace Torridor.Core.Generated {

[MessagePackSerializable<global::System.Guid[]>]
sealed class GeneratedServerProceduresRoots : MessagePackFormatterFactory {
    public static readonly GeneratedServerProceduresRoots Instance = new();

    public override object? CreateFormatter<TWriteBuffer, TReadBuffer>(Type type) {
        if (type == typeof(global::System.Guid[]))
        {
            return new ArrayFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        }

        if (type == typeof(global::Torridor.BaseModel.Values.HeldBlob[]))
        {
            return new ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.BaseModel.Values.HeldBlob>();
        }

        if (type == typeof(global::Torridor.Core.CommandOnObj[]))
        {
            return new ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CommandOnObj>();
        }

        if (type == typeof(global::Torridor.Core.PluginFile[]))
        {
            return new ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.PluginFile>();
        }

        if (type == typeof(global::Torridor.Data.DatabaseLayer.HistoryCommitSummary[]))
        {
            return new ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.HistoryCommitSummary>();
        }

        if (type == typeof(global::Torridor.Data.DatabaseLayer.HistoryObjectChanges[]))
        {
            return new ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.HistoryObjectChanges>();
        }

        if (type == typeof(global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry[]))
        {
            return new ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry>();
        }

        if (type == typeof(global::Torridor.Data.Model.ModelEdit[]))
        {
            return new ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Model.ModelEdit>();
        }

        if (type == typeof(global::System.String[]))
        {
            return new ArrayFormatter<TWriteBuffer, TReadBuffer, global::System.String>();
        }

        return null; // Return null if this factory can't serialize it.
    }

    public override object CreateFormatter(Type writeBufferType, Type readBufferType, Type valueType) => null;

    [global::System.Runtime.CompilerServices.ModuleInitializerAttribute]
    internal static void RegisterMessagePackRoots()
    {
        SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::System.Guid[]>(Instance);
        SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.BaseModel.Values.HeldBlob[]>(Instance);
        SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Core.CommandOnObj[]>(Instance);
        SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Core.PluginFile[]>(Instance);
        SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Data.DatabaseLayer.HistoryCommitSummary[]>(Instance);
        SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Data.DatabaseLayer.HistoryObjectChanges[]>(Instance);
        SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry[]>(Instance);
        SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Data.Model.ModelEdit[]>(Instance);
        SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::System.String[]>(Instance);
    }

} // class GeneratedServerProceduresRoots

} // namespace Torridor.Core.Generated
