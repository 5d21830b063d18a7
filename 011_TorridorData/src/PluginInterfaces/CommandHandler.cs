/*
 * Bundles a command's key and input id with its UnavailableCall and RunCall values as one
 * immutable value.
 */
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Predicates;

namespace Torridor.Data.PluginInterfaces;

internal readonly record struct CommandHandler
  (string Key, Guid Input, UnavailableCall Unavailable, RunCall Run);
