namespace Torridor.Core.Generated;
#nullable enable
using global::System;
using global::System.Collections;
using global::System.Collections.Concurrent;
using global::System.Collections.Generic;
using global::System.Runtime.CompilerServices;
using global::MessagePack;
using global::MessagePack.Formatters;
using global::MessagePack.Internal;
using global::Torridor.Core.Generated;
[MessagePackSerializable<LiveQueryResult[]>]
internal sealed class GeneratedClientProceduresRoots : MessagePackFormatterFactory
{
 public static readonly GeneratedClientProceduresRoots Instance = new();
 public override object? CreateFormatter<TWriteBuffer,TReadBuffer>(Type type){
 if(type==typeof(global::Torridor.Core.LiveQueryResult[])){return new ArrayFormatter<TWriteBuffer,TReadBuffer,global::Torridor.Core.LiveQueryResult>();}
 return null;}
 public override object? CreateFormatter(Type writeBufferType, Type readBufferType, Type valueType) => null;
 [ModuleInitializer]
 internal static void RegisterMessagePackRoots() {
  global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Core.LiveQueryResult[]>(Instance);
 }
}
