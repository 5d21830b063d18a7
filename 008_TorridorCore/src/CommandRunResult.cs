/*
 * MessagePack record for a command run: its outcome, an optional Text message, the Open Guid and
 * any validation errors.
 */
using System;
using MessagePack;
using Torridor.Data;
using Torridor.Data.Localization;

namespace Torridor.Core;

[MessagePackResolver]
public record struct CommandRunResult([property: Key(0)] CommandOutcome Outcome, [property: Key(1)] Text? Message, [property: Key(2)] Guid Open, [property: Key(3)] ValidationError[] Errors);
