using System;

namespace Torridor.Client.AppLifetime;

/// <summary>
/// An account remembered on the device.
/// </summary>
internal readonly record struct SavedAccount(Guid AccountId, string Email, string Name);
