using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Torridor.Data.DatabaseLayer;

/// <summary>
/// A cache that records the reads of a pass over the database, and returns the recorded values
/// instead of reading the database again when the next pass makes the same reads.
/// <para>
/// Every "get" DAL method should consult this before reading, and record its returned values
/// afterwards. How far that "should" goes matters only for speed, as these two hold for each use:
/// <list type="bullet">
/// <item>misses are always allowed, reading again only costs time,</item>
/// <item>every change marked through <see cref="MarkDataChanged"/> makes the cache begin anew.</item>
/// </list>
/// A read is recorded as the bytes of its key followed by the bytes of what it returned.
/// </para>
/// <para>
/// Memory is a bump allocated <see cref="Arena"/>. <see cref="PassEnd"/> rewinds it instead of
/// deallocating, so the memory is reused. Each pass is matched against the last recorded one from
/// the start, and the first read that differs from the recording, or goes past its end, makes the
/// rest of the pass a miss. A read hands back a view over the memory, not a copy.
/// </para>
/// </summary>
internal class L1Caching
{
    /// <summary>
    /// The memory, null on the server.
    /// </summary>
    private readonly Arena? Arena;

    /// <summary>
    /// The pass that is recorded, as an amount in the <see cref="Arena"/> and the data version it
    /// was recorded in.
    /// </summary>
    private int recordedLength;
    /// <summary>
    /// A recording is reused only while DataVersion still equals this value, so a change made
    /// during a later pass also makes it stale.
    /// </summary>
    private int recordedVersion;

    /// <summary>
    /// Whether the recording must not be reused, as the data has changed since.
    /// </summary>
    private bool invalidated;

    /// <summary>
    /// Whether the pass read something different from the recording, so the rest of it misses.
    /// </summary>
    private bool diverged;

    private int passReads;
    private int passMisses;
    private L1MissReason passFirstMiss;
    /// <summary>
    /// This is indexed by the byte value of L1MissReason, so it needs one slot for each reason
    /// value.
    /// </summary>
    private readonly int[] passesByFirstMiss = new int[5];

    /// <summary>
    /// Creates one with memory on the client and one without memory on the server.
    /// </summary>
    public L1Caching(bool onClient)
    {
        if (onClient)
        {
            Arena = new Arena();
        }
    }

    /// <summary>
    /// Whether it caches at all.
    /// </summary>
    public bool IsEnabled => Arena != null;

    /// <summary>
    /// Reads that were returned out of memory instead of the database.
    /// </summary>
    public int Hits { get; private set; }

    /// <summary>
    /// Passes that have been completed, a pass in which nothing was read does not count.
    /// </summary>
    public int MeasuredPasses { get; private set; }

    /// <summary>
    /// Passes that matched the whole recording and read only out of memory.
    /// </summary>
    public int FullyCachedPasses { get; private set; }

    /// <summary>
    /// Of the passes that have been completed, how many matched the whole recording and read only
    /// out of memory, 0 when there have been none.
    /// </summary>
    public float FullyCachedPassRatio => MeasuredPasses == 0 ? 0 : (float)FullyCachedPasses / MeasuredPasses;

    /// <summary>
    /// How many passes had their first miss for the given reason.
    /// </summary>
    public int PassesFirstMissedBecause(L1MissReason reason) => passesByFirstMiss[(byte)reason];

    /// <summary>
    /// Ends the current pass and begins a new one. The last one is kept as the recording for the
    /// new one to match against, unless the data has changed during it; then the next pass
    /// records again from the start.
    /// </summary>
    public void PassEnd()
    {
        if (Arena == null)
            return;

        // A pass that read nothing changes no statistics, but its empty recording still replaces
        // the previous one.
        if (passReads > 0)
        {
            MeasuredPasses++;
            if (passMisses == 0)
                FullyCachedPasses++;
            else
                passesByFirstMiss[(byte)passFirstMiss]++;
        }

        passReads = 0;
        passMisses = 0;
        passFirstMiss = L1MissReason.None;
        // After an invalidation the length is set to 0, so the next pass's first read misses with
        // NoRecording and it records from the start.
        if (invalidated)
            recordedLength = 0;
        else
        {
            // The recording is everything that was written up to Pos. Data before a divergence
            // point was matched, and data after it was recorded anew.
            recordedLength = Arena.Pos;
            recordedVersion = DataVersion;
        }

        // Rewinding makes the next pass read the recording from its start and overwrite it as it
        // goes. Spans handed out earlier then point at reused memory.
        Arena.Pos = 0;
        invalidated = false;
        diverged = false;
    }

    /// <summary>
    /// Bumped at every <see cref="MarkDataChanged"/>; a recording only counts in the version it
    /// was recorded in.
    /// </summary>
    public int DataVersion { get; private set; }

    /// <summary>
    /// Declares the current memory not to hold what the database has anymore, every read after
    /// this misses until it is recorded again.
    /// </summary>
    public void MarkDataChanged()
    {
        invalidated = true;
        DataVersion++;
    }

    /// <summary>
    /// The memory, if it holds the value. On the server, or after an invalidation that has not
    /// been recorded, there is nothing and its caller reads and <see cref="Insert{TKey,TValue}">records</see>
    /// it.
    /// </summary>
    public bool TryGetValue<TKey, TValue>(TKey key, out TValue value)
        where TKey : unmanaged where TValue : unmanaged
    {
        value = default;
        // A recorded value whose size is not TValue's is treated as a miss instead of being read
        // as the wrong type.
        if (!TryRead(AsBytes(ref key), out var read) || read.Length != Unsafe.SizeOf<TValue>())
            return false;

        value = MemoryMarshal.Read<TValue>(read);
        return true;
    }

    /// <summary>
    /// The bytes of the memory for the given key, which has a size of its own (unlike
    /// <see cref="TryGetValue{TKey,TValue}"/> where the size is the value's). The returned span is a
    /// view into the memory; on a miss the caller records the bytes through <see cref="InsertSpan{TKey}"/>.
    /// </summary>
    public bool TryGetSpan<TKey>(TKey key, out ReadOnlySpan<byte> value) where TKey : unmanaged =>
        TryRead(AsBytes(ref key), out value);

    /// <summary>
    /// Records the value for the pass, on the server it goes nowhere.
    /// </summary>
    public void Insert<TKey, TValue>(TKey key, TValue value) where TKey : unmanaged where TValue : unmanaged =>
        Write(AsBytes(ref key), AsBytes(ref value));

    /// <summary>
    /// Records the bytes for the pass, on the server it goes nowhere.
    /// </summary>
    public void InsertSpan<TKey>(TKey key, ReadOnlySpan<byte> value) where TKey : unmanaged =>
        Write(AsBytes(ref key), value);

    /// <summary>
    /// Reads the bytes the recording has for the pass's next read, if it has one for that read
    /// with the same key. Otherwise it misses, and the rest of the pass is recorded anew from
    /// here. The bytes stay in the memory until the next pass begins.
    /// </summary>
    private bool TryRead(scoped ReadOnlySpan<byte> key, out ReadOnlySpan<byte> value)
    {
        value = default;
        if (Arena == null)
            return false; // no recording is kept on the server

        passReads++;
        // A stale version is only checked after invalidated and diverged, so the first miss reason
        // reports the cause that is most specific.
        if (invalidated || diverged || DataVersion != recordedVersion)
        {
            Miss(invalidated ? L1MissReason.DataChanged :
                 diverged ? L1MissReason.SequenceChanged :
                 L1MissReason.StaleVersion);
            return false;
        }

        var read = Arena.Pos;
        // Reads that go past the end of the recording start recording at the current position,
        // which extends the recording.
        if (read >= recordedLength)
        {
            Miss(L1MissReason.NoRecording);
            Diverge(read);
            return false;
        }

        if (!Arena.TryReadFromPos(out Slot slot) || !Arena.TryReadFromPos(slot.KeyLength, out var recordedKey) ||
            !key.SequenceEqual(recordedKey) || !Arena.TryReadFromPos(slot.ValueLength, out var recordedValue) ||
            Arena.Pos > recordedLength)
        {
            Miss(L1MissReason.SequenceChanged);
            // Pos goes back to the start of this slot, so the caller's Insert overwrites it and
            // everything after it.
            Diverge(read);
            return false;
        }

        value = recordedValue;
        Hits++;
        return true;
    }

    private void Miss(L1MissReason reason)
    {
        if (passMisses == 0)
            passFirstMiss = reason;

        passMisses++;
    }

    /// <summary>
    /// Appends a read to the memory. On the server, or after an invalidation in this pass, it
    /// goes nowhere.
    /// </summary>
    private unsafe void Write(scoped ReadOnlySpan<byte> key, scoped ReadOnlySpan<byte> value)
    {
        // No memory to record on the server, and after an invalidation nothing is recorded
        // until the next pass.
        if (Arena == null || invalidated)
            return;

        // The header comes first, so that TryRead can learn how many bytes the key and the value
        // take up.
        Arena.Allocate(new Slot { KeyLength = key.Length, ValueLength = value.Length });
        Arena.AllocateSlice(key);
        Arena.AllocateSlice(value);
    }

    /// <summary>
    /// Begins recording again from here in the memory, the rest of the pass misses.
    /// </summary>
    private void Diverge(int pos)
    {
        Arena!.Pos = pos;
        diverged = true;
    }

    private static ReadOnlySpan<byte> AsBytes<T>(ref T value) where T : unmanaged =>
        MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref value, 1));
}
