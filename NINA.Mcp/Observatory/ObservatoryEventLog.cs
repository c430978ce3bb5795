using System.Security.Cryptography;

namespace NINA.Mcp.Observatory;

/// <summary>
/// The one place an observatory event is recorded: a bounded, cursor-readable buffer that the Observatory
/// export, <c>get_events</c> and the other agent tools share, each remembering their own position
/// instead of owning a buffer apiece.
/// </summary>
/// <remarks>
/// Thread-safe, and nothing in it performs a blocking sleep. Ids start from a clock-derived value, so a
/// later run normally starts above an earlier run's ids, and a cursor beyond the buffer's head is treated
/// as expired rather than silently resuming at a live entry.
/// </remarks>
public sealed class ObservatoryEventLog
{
    /// <summary>The most events kept. Beyond it the oldest entry of the lowest severity is dropped.</summary>
    public const int Capacity = 2000;

    /// <summary>
    /// One lock guards the entry list, lastId, lastDroppedId and the current signal together, so a
    /// read never sees them out of step.
    /// </summary>
    private readonly object gate = new();
    private readonly List<ObservatoryEvent> events = new();
    private readonly TimeProvider timeProvider;

    /// <summary>
    /// The id this buffer started from; a cursor below it predates this run.
    /// </summary>
    private readonly long firstId;

    private long lastId;
    /// <summary>
    /// Highest id ever dropped at the capacity bound; it stays 0 until something is dropped, and 0
    /// never exceeds the starting id.
    /// </summary>
    private long lastDroppedId;
    /// <summary>
    /// Replaced on every publish. A waiter holding the old task is woken, and a later waiter gets
    /// the fresh one.
    /// </summary>
    private TaskCompletionSource published = NewSignal();

    /// <summary>Identifies this buffer across sessions: a token states which buffer it is relative to, so one from another buffer is never compared as though it were this one.</summary>
    public string RunId { get; } = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4));

    public ObservatoryEventLog()
        : this(TimeProvider.System)
    {
    }

    public ObservatoryEventLog(TimeProvider timeProvider)
    {
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        this.firstId = InitialId(timeProvider.GetUtcNow());
        this.lastId = this.firstId;
    }

    /// <summary>
    /// The starting id for a buffer created at <paramref name="now"/>: the whole seconds since the start
    /// of 2025, times four, and never below 0.
    /// </summary>
    /// <remarks>
    /// A later run therefore starts above an earlier run's ids as long as that run recorded no more than
    /// four events a second on average.
    /// </remarks>
    internal static long InitialId(DateTimeOffset now)
    {
        // Dividing ticks truncates to whole seconds. For example, 2025-01-01 00:01:00.9 UTC gives
        // 60 seconds and a starting id of 240. Any time before 2025 gives 0.
        var seconds = (now - new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero)).Ticks / TimeSpan.TicksPerSecond;
        return Math.Max(0, seconds) * 4;
    }

    /// <summary>Returns the most recently assigned id, or the starting id when nothing has been recorded.</summary>
    public long LatestId
    {
        get
        {
            lock (gate)
            {
                return lastId;
            }
        }
    }

    /// <summary>
    /// Records an entry and wakes anyone waiting for events. Ids count up by one from the buffer's
    /// starting id.
    /// </summary>
    public ObservatoryEvent Publish(string kind, EventSeverity severity, string message, IReadOnlyDictionary<string, object?>? data = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(kind);
        ArgumentNullException.ThrowIfNull(message);

        ObservatoryEvent recorded;
        TaskCompletionSource signal;
        lock (gate)
        {
            // Ids are assigned under the lock, so list order is id order; Read, Recent and DropOne
            // all rely on that.
            lastId++;
            recorded = new ObservatoryEvent(lastId, timeProvider.GetLocalNow(), kind, severity, message, data);
            events.Add(recorded);
            while (events.Count > Capacity)
            {
                DropOne();
            }

            // Every waiter observes the same signal, so completing the replaced one wakes them all at once.
            signal = published;
            published = NewSignal();
        }

        // Completed after the lock is released. The signal runs continuations asynchronously, so a
        // woken waiter never runs inside Publish.
        signal.TrySetResult();
        return recorded;
    }

    /// <param name="runId">
    /// The buffer a caller's <paramref name="sinceId"/> is relative to, or <c>null</c> when unknown.
    /// A non-null value that does not name this buffer's run is treated like a cursor beyond the head:
    /// a page of the entries held, flagged missed.
    /// </param>
    public EventPage Read(long sinceId, int max, Func<ObservatoryEvent, bool>? filter = null, string? runId = null)
    {
        lock (gate)
        {
            // A cursor above the head cannot come from this run, so it is reset to 0 and the page
            // starts from the oldest entry held.
            var foreign = sinceId > lastId || (runId is not null && !string.Equals(runId, RunId, StringComparison.OrdinalIgnoreCase));
            if (foreign)
            {
                sinceId = 0;
            }

            var matching = events.Where(entry => entry.Id > sinceId && (filter?.Invoke(entry) ?? true)).ToList();
            // A max of zero or less still delivers one entry, so a caller always makes progress.
            // When more is true, delivered holds at least one entry.
            var delivered = matching.Take(Math.Max(1, max)).ToList();
            var more = matching.Count > delivered.Count;

            // Events dropped at the capacity bound after the cursor, a cursor from before this run, or a
            // foreign cursor all mean the caller's read of the buffer is incomplete.
            var missed = foreign || (sinceId > 0 && sinceId < firstId) || lastDroppedId > Math.Max(sinceId, firstId);

            // Resume after the last delivered entry when more is waiting, otherwise at the head.
            var next = more
                ? delivered[^1].Id
                : Math.Max(sinceId, lastId);

            // When nothing more waits, NextSinceId is the head even if the filter matched nothing,
            // so the next read skips the entries already scanned.
            return new EventPage(delivered, lastId, next, more, missed, RunId);
        }
    }

    /// <summary>The newest entries regardless of cursor, for when a surface opens and there is no cursor yet.</summary>
    /// <remarks>
    /// <c>NextSinceId</c> is the head: however many entries this returns, reading forward from them skips
    /// nothing and re-delivers nothing, so it is safe whether the caller kept the lot, a filtered few, or none.
    /// </remarks>
    public EventPage Recent(int max, Func<ObservatoryEvent, bool>? filter = null)
    {
        lock (gate)
        {
            var matching = events.Where(entry => filter?.Invoke(entry) ?? true).ToList();
            // The last max matches are kept. With 10 matches and max 3, seven are skipped.
            var delivered = matching.Skip(Math.Max(0, matching.Count - Math.Max(1, max))).ToList();

            // Never flagged missed, because the caller starts from the head and has no earlier
            // position to have missed from.
            return new EventPage(delivered, lastId, lastId, More: false, Missed: false, RunId);
        }
    }

    /// <summary>
    /// Waits until a matching event arrives after <paramref name="sinceId"/>, or until <paramref name="wait"/>
    /// elapses, and returns either way. Cancellation and the deadline both end the wait with a normal page.
    /// </summary>
    /// <remarks>
    /// The signal observed is the one installed under the gate at the same moment as the page, so a publish
    /// racing this read either shows in the page or completes the signal this waits on — never neither.
    /// </remarks>
    public async Task<EventPage> WaitAsync(long sinceId, int max, Func<ObservatoryEvent, bool>? filter, TimeSpan wait, CancellationToken cancellationToken, string? runId = null)
    {
        // The deadline is fixed once, so wake-ups for non-matching events do not extend the total
        // wait.
        var deadline = timeProvider.GetUtcNow() + wait;
        var cursor = sinceId;
        string? cursorRun = runId;
        var missed = false;

        while (true)
        {
            EventPage page;
            Task arrived;
            // Read takes the same lock again. The lock is re-entrant, so the page and the signal
            // come from one locked moment.
            lock (gate)
            {
                page = Read(cursor, max, filter, cursorRun);
                arrived = published.Task;
            }

            // Kept across loop passes, because later reads use the advanced cursor and no longer
            // report a gap seen on the first pass.
            missed |= page.Missed;

            var remaining = deadline - timeProvider.GetUtcNow();
            // A wait of zero or less returns the first page at once, even when it is empty.
            if (page.Events.Count > 0 || remaining <= TimeSpan.Zero)
            {
                return page with { Missed = missed };
            }

            // Nothing matched in the entries seen, so the next read should not re-deliver them.
            cursor = page.NextSinceId;

            // The advanced cursor was resolved against this buffer, so it is no longer checked against
            // the caller's run.
            cursorRun = null;
            try
            {
                // The signal completes on any publish, matching or not, so the loop reads again
                // rather than returning.
                await arrived.WaitAsync(remaining, timeProvider, cancellationToken).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                // One more read after the deadline returns an event that arrived after the last
                // pass.
                return Read(cursor, max, filter) with { Missed = missed };
            }
            catch (OperationCanceledException)
            {
                // TaskCanceledException derives from OperationCanceledException, so every
                // cancellation ends here with a page rather than an exception.
                return Read(cursor, max, filter) with { Missed = missed };
            }
        }
    }

    private void DropOne()
    {
        // At the capacity bound the lowest-severity, oldest entry goes; its id is remembered so a
        // reader whose cursor precedes it learns that it missed something.
        var lowest = events.Min(entry => entry.Severity);
        // FindIndex returns the first match, which is the oldest, since the list is in id order.
        // Enum values compare by their underlying number.
        var index = events.FindIndex(entry => entry.Severity == lowest);
        // The maximum keeps the mark from moving back. If id 1500 was dropped, a cursor of 1200
        // reads as missed and one of 1600 does not.
        lastDroppedId = Math.Max(lastDroppedId, events[index].Id);
        events.RemoveAt(index);
    }

    private static TaskCompletionSource NewSignal() => new(TaskCreationOptions.RunContinuationsAsynchronously);
}
