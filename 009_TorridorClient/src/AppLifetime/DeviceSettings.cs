using System.Threading;
using Torridor.Client.Shared;
using Torridor.Data.PluginInterfaces;
using Torridor.Diagnostics;

namespace Torridor.Client.AppLifetime;

/// <summary>
/// The desktop settings: machine-local, written under "settings/" in the device's store.
/// </summary>
internal sealed class DeviceSettings : ISettingStore
{
  public DeviceSettings(IDeviceStore store)
  {
    this.store = store;
    // The store id sits in the high 32 bits and the write count in the low 32, so the first
    // store's stamps start at 1 << 32 = 4294967296.
    this.store_ = (long)Interlocked.Increment(ref stores) << 32;
  }

  private readonly IDeviceStore store;
  private const string Prefix = "settings/";

  // One id per store in the high half of the stamp, so the stamps of two stores never match.
  private static int stores;
  private readonly long store_;
  private uint writes;

  public long Stamp => store_ | writes;

  /// <summary>
  /// The flag is not used here; every setting is machine-wide.
  /// </summary>
  public string Get(string key, bool mine) => this.store.Read(Prefix + key);

  public void Set(string key, bool mine, string json)
  {
    // Counted before the write, so even a failed save changes the stamp.
    this.writes++;
    // A null value removes the key rather than storing it.
    string error = json == null ? this.store.Delete(Prefix + key) : this.store.Write(Prefix + key, json);
    if (error != null)
    {
      Logging.Log(LogFlags.Err, $"Saving the device setting {key} failed: {error}");
    }
  }
}
