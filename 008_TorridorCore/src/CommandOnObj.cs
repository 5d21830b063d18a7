/*
 * MessagePack record pairing a command name with an object id and its Availability.
 */
using System;
using MessagePack;
using Torridor.Data;

namespace Torridor.Core;

[MessagePackResolver]
public record struct CommandOnObj([property: Key(0)] string Command, [property: Key(1)] Guid ObjId, [property: Key(2)] Availability Availability);
