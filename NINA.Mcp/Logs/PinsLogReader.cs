/*
 * Returns the newest matching PINS log entries by reading a stream backwards in chunks, splitting
 * each chunk into lines from its end, and passing each line to a Collector. Lines therefore arrive
 * newest first. Non-header lines pile up as continuation lines until their header line arrives,
 * and then they become that entry's detail. The Collector first tries a byte-level header check
 * that allocates nothing and drops entries that cannot match; it decodes every other line and
 * parses it with TryParseLine. The scan stops at the file start, at the byte budget, at enough
 * results, or at the first entry older than Since.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace NINA.Mcp.Logs
{
    /// <summary>
    /// Reads the newest entries from a PINS log file by scanning backwards from the end.
    /// Log files can be large and the newest entries are what matters, so nothing streams forward
    /// from the start.
    /// </summary>
    public static class PinsLogReader
    {
        /// <summary>How far back a single pass may read before it gives up.</summary>
        public const long DefaultMaxScanBytes = 32 * 1024 * 1024;

        /// <summary>Longest message text kept per entry.</summary>
        public const int MaxMessageLength = 2000;

        /// <summary>Stack traces are kept, but capped.</summary>
        public const int MaxDetailLength = 4000;

        /// <summary>
        /// Formats the string parser tries, in order, on the header's first field with the
        /// invariant culture.
        /// </summary>
        private static readonly string[] TimeFormats = { "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", "yyyy-MM-dd'T'HH:mm:ss" };
        /// <summary>
        /// Bytes read per backward pass.
        /// </summary>
        private const int ChunkSize = 64 * 1024;
        /// <summary>
        /// Cap on continuation lines kept as one entry's detail.
        /// </summary>
        private const int MaxDetailLines = 60;

        /// <summary>Longest line fragment carried from one chunk to the next; anything longer is cut.</summary>
        private const int MaxLineBytes = 64 * 1024;

        public static PinsLogReadResult ReadTail(string path, PinsLogQuery query, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(path);
            ArgumentNullException.ThrowIfNull(query);
            // Sharing ReadWrite and Delete lets another process keep the file open for writing, or
            // delete it, while it is read here.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return ReadTail(stream, query, cancellationToken);
        }

        public static PinsLogReadResult ReadTail(Stream stream, PinsLogQuery query, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(stream);
            ArgumentNullException.ThrowIfNull(query);

            var collector = new Collector(query);
            long length = stream.Length;
            // The budget is never below one chunk, so a zero or negative MaxScanBytes still reads
            // up to 64 KiB.
            long budget = Math.Max(ChunkSize, query.MaxScanBytes);

            // Room for one chunk plus the carried line fragment.
            byte[] buffer = ArrayPool<byte>.Shared.Rent(2 * ChunkSize);
            try
            {
                return Scan(stream, collector, buffer, length, budget, cancellationToken);
            }
            finally
            {
                // The buffer goes back to the pool even when Scan throws, for instance on
                // cancellation.
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }

        /// <summary>
        /// position is the file offset of the oldest byte read so far. carry counts the bytes at
        /// data[0] that hold a line whose start lies earlier in the file.
        /// </summary>
        private static PinsLogReadResult Scan(Stream stream, Collector collector, byte[] data,
            long length, long budget, CancellationToken cancellationToken)
        {
            long position = length;
            int carry = 0;

            while (position > 0 && !collector.Done && length - position < budget)
            {
                cancellationToken.ThrowIfCancellationRequested();

                long remainingBudget = budget - (length - position);
                // With the default 32 MiB budget, a 100 KiB file is read as 64 KiB, leaving
                // position at 36 KiB, then as the last 36 KiB, leaving position at 0.
                int read = (int)Math.Min(ChunkSize, Math.Min(position, remainingBudget));
                position -= read;

                // Move the unfinished line fragment behind the space for the new chunk.
                Buffer.BlockCopy(data, 0, data, read, carry);
                // A seek is needed on every pass because each read covers an earlier region than
                // the one before it.
                stream.Seek(position, SeekOrigin.Begin);
                stream.ReadExactly(data, 0, read);

                // data[0..end) is now the new chunk followed by the carried fragment, in file
                // order.
                int end = read + carry;
                while (!collector.Done)
                {
                    // Taking the last newline each time yields lines newest first. A trailing
                    // newline at the file end yields an empty line, which the Collector ignores.
                    int newline = data.AsSpan(0, end).LastIndexOf((byte)'\n');
                    if (newline < 0)
                    {
                        break;
                    }
                    collector.AddLine(data, newline + 1, end - newline - 1);
                    end = newline;
                }

                // The text before the first newline is the unfinished part of a line. Keeping its
                // first MaxLineBytes bytes keeps the part nearest the line's start, where the
                // header is, and cuts its end. Because of this, read plus carry never exceeds 2 *
                // ChunkSize.
                carry = Math.Min(end, MaxLineBytes);
            }

            // The leftover counts as a whole first line only once position reaches 0. When the
            // budget ends the scan, the fragment is dropped.
            bool atFileStart = position == 0 && !collector.Done;
            if (atFileStart && carry > 0)
            {
                collector.AddLine(data, 0, carry);
            }

            // The second value is true only when the whole file was scanned and the collector
            // still wanted more. The last two values are the bytes scanned and the file length.
            return new PinsLogReadResult(
                collector.Results(),
                atFileStart && !collector.Done,
                collector.ReachedSince,
                collector.OldestTime,
                length - position,
                length);
        }

        /// <summary>Parses one header line, or returns false when it is not a PINS entry.</summary>
        public static bool TryParseLine(string line, out PinsLogEntry? entry)
        {
            entry = null;
            // A header starts with the timestamp's first digit and is at least 20 characters long.
            if (line.Length < 20 || !char.IsDigit(line[0]))
            {
                return false;
            }

            // Splitting into at most six parts keeps any pipes in the message inside the last
            // part.
            var parts = line.Split('|', 6);
            if (parts.Length < 3)
            {
                return false;
            }

            if (!DateTime.TryParseExact(parts[0], TimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
            {
                return false;
            }

            if (!TryParseLevel(parts[1], out var level))
            {
                return false;
            }

            string? source = null;
            string? member = null;
            int? sourceLine = null;
            string text;
            if (parts.Length >= 5 && int.TryParse(parts[4], NumberStyles.None, CultureInfo.InvariantCulture, out var lineNumber))
            {
                source = parts[2];
                member = parts[3];
                sourceLine = lineNumber;
                text = parts.Length == 6 ? parts[5] : string.Empty;
            }
            else
            {
                // Message itself contained pipes; they belong to Message.
                text = string.Join('|', parts.Skip(2));
            }

            // Detail starts as null; the Collector attaches the continuation lines later.
            entry = new PinsLogEntry(parts[0], level, source, member, sourceLine, Truncate(text, MaxMessageLength), null)
            {
                ParsedTime = time,
            };
            return true;
        }

        /// <summary>
        /// Trims and ignores case, and accepts the aliases VERBOSE, INFORMATION and WARN. For null
        /// or unknown text it returns false with level Info. The byte overload accepts only exact
        /// upper-case names, so a header it rejects can still be parsed here.
        /// </summary>
        public static bool TryParseLevel(string? text, out PinsLogLevel level)
        {
            level = PinsLogLevel.Info;
            switch (text?.Trim().ToUpperInvariant())
            {
                case "TRACE":
                case "VERBOSE":
                    level = PinsLogLevel.Trace; return true;
                case "DEBUG":
                    level = PinsLogLevel.Debug; return true;
                case "INFO":
                case "INFORMATION":
                    level = PinsLogLevel.Info; return true;
                case "WARNING":
                case "WARN":
                    level = PinsLogLevel.Warning; return true;
                case "ERROR":
                    level = PinsLogLevel.Error; return true;
                case "FATAL":
                    level = PinsLogLevel.Fatal; return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads the time and level of a raw header line without allocating; false when
        /// <paramref name="line"/> is not a PINS header.
        /// </summary>
        private static bool TryReadHeaderFields(ReadOnlySpan<byte> line, out int timeLength, out DateTime time, out PinsLogLevel level)
        {
            timeLength = 0;
            time = default;
            level = PinsLogLevel.Info;

            if (line.Length < 20 || line[0] < '0' || line[0] > '9')
            {
                return false;
            }

            int timeEnd = line.IndexOf((byte)'|');
            // The time field is at most 27 bytes: 19 for whole seconds, plus a dot and up to seven
            // fraction digits.
            if (timeEnd < 0 || timeEnd > 27)
            {
                return false;
            }
            // The level field must be closed by a second pipe, or the line is not a header.
            int levelEnd = line[(timeEnd + 1)..].IndexOf((byte)'|');
            if (levelEnd < 0)
            {
                return false;
            }

            timeLength = timeEnd;
            // Only time and level are read. Source, member and message are left for the full
            // parse.
            return TryParseTime(line[..timeEnd], out time)
                && TryParseLevel(line.Slice(timeEnd + 1, levelEnd), out level);
        }

        private static bool TryParseTime(ReadOnlySpan<byte> text, out DateTime time)
        {
            time = default;
            // Accepted lengths are 19, or 21 to 27 with '.' at index 19, so the fraction has one
            // to seven digits.
            if (text.Length != 19 && (text.Length < 21 || text.Length > 27 || text[19] != '.'))
            {
                return false;
            }

            if (text[4] != '-' || text[7] != '-' || text[10] != 'T' || text[13] != ':' || text[16] != ':')
            {
                return false;
            }
            // Every field sits at a fixed offset, so digits are read by position.
            if (!TryDigits(text, 0, 4, out int year) || !TryDigits(text, 5, 2, out int month) || !TryDigits(text, 8, 2, out int day)
                || !TryDigits(text, 11, 2, out int hour) || !TryDigits(text, 14, 2, out int minute) || !TryDigits(text, 17, 2, out int second))
            {
                return false;
            }

            // year < 1 must be checked before DaysInMonth, which throws for it. Four digits keep
            // the year at or below 9999, and the range checks keep the DateTime constructor from
            // throwing.
            if (year < 1 || month is < 1 or > 12 || day < 1 || day > DateTime.DaysInMonth(year, month)
                || hour > 23 || minute > 59 || second > 59)
            {
                return false;
            }

            // Fewer than seven fractional digits are scaled up to ticks.
            long ticks = 0;
            if (text.Length > 19)
            {
                // ".5" has one digit: 5 × 10^6 = 5,000,000 ticks, half a second. Seven digits such
                // as ".1234567" are used unscaled.
                int fraction = text.Length - 20;
                if (!TryDigits(text, 20, fraction, out int value))
                {
                    return false;
                }
                ticks = value;
                for (int i = fraction; i < 7; i++)
                {
                    ticks *= 10;
                }
            }

            time = new DateTime(year, month, day, hour, minute, second).AddTicks(ticks);
            return true;
        }

        /// <summary>
        /// There is no bounds check; callers only pass ranges inside an already checked length. At
        /// most seven digits are read, which fits in int.
        /// </summary>
        private static bool TryDigits(ReadOnlySpan<byte> text, int start, int length, out int value)
        {
            value = 0;
            for (int i = start; i < start + length; i++)
            {
                int digit = text[i] - '0';
                if (digit is < 0 or > 9)
                {
                    return false;
                }
                value = value * 10 + digit;
            }
            return true;
        }

        private static bool TryParseLevel(ReadOnlySpan<byte> text, out PinsLogLevel level)
        {
            level = PinsLogLevel.Info;
            if (text.SequenceEqual("INFO"u8)) { level = PinsLogLevel.Info; }
            else if (text.SequenceEqual("DEBUG"u8)) { level = PinsLogLevel.Debug; }
            else if (text.SequenceEqual("WARNING"u8)) { level = PinsLogLevel.Warning; }
            else if (text.SequenceEqual("ERROR"u8)) { level = PinsLogLevel.Error; }
            else if (text.SequenceEqual("TRACE"u8)) { level = PinsLogLevel.Trace; }
            else if (text.SequenceEqual("FATAL"u8)) { level = PinsLogLevel.Fatal; }
            else { return false; }
            return true;
        }

        /// <summary>
        /// Lines are split only on '\n', so a CRLF file leaves a '\r' that is stripped here.
        /// </summary>
        private static string Decode(byte[] data, int offset, int count)
        {
            string text = Encoding.UTF8.GetString(data, offset, count);
            return text.EndsWith('\r') ? text[..^1] : text;
        }

        /// <summary>
        /// A cut string ends up maxLength + 2 characters long because of the appended " …".
        /// </summary>
        private static string Truncate(string text, int maxLength)
            => text.Length <= maxLength ? text : string.Concat(text.AsSpan(0, maxLength), " …");

        /// <summary>
        /// Holds the state of one backward scan and decides for each line whether it is stored,
        /// dropped or ends the scan.
        /// </summary>
        private sealed class Collector
        {
            private readonly PinsLogQuery query;
            private readonly List<PinsLogEntry> results = new();
            /// <summary>
            /// Non-header lines seen since the last header, newest first.
            /// </summary>
            private readonly List<string> continuation = new();

            // Search text usable on raw header lines, or null when only the full check applies.
            private readonly string? containsText;
            /// <summary>
            /// Scratch buffer reused by MayContain, grown as needed.
            /// </summary>
            private char[] decoded = new char[1024];
            private string? oldestTime;
            private readonly char[] oldestTimeBuffer = new char[32];
            /// <summary>
            /// The oldest time is kept either as a string from the full parse or as characters in
            /// oldestTimeBuffer from the fast path; -1 selects the string.
            /// </summary>
            private int oldestTimeLength = -1;

            public Collector(PinsLogQuery query)
            {
                this.query = query;
                // Search text that is empty or only whitespace means no text filter.
                string? trimmed = string.IsNullOrWhiteSpace(query.Contains) ? null : query.Contains.Trim();

                // '\n' never appears inside a line; '…' means the message was already truncated at
                // parse time, so a raw-line match would diverge from the full check.
                containsText = trimmed == null || trimmed.Contains('\n') || trimmed.Contains('…') ? null : trimmed;
            }

            public bool Done { get; private set; }

            public bool ReachedSince { get; private set; }

            /// <summary>
            /// Builds a new string on each read when the fast path recorded the time.
            /// </summary>
            public string? OldestTime
                => oldestTimeLength < 0 ? oldestTime : new string(oldestTimeBuffer, 0, oldestTimeLength);

            /// <summary>
            /// Fast path: a header line that cannot match gets no string allocation and no detail.
            /// </summary>
            public void AddLine(byte[] data, int offset, int count)
            {
                if (Done)
                {
                    return;
                }

                var line = data.AsSpan(offset, count);
                // A line the fast path cannot read is decoded and sent to the string overload.
                // That overload stores it as continuation or parses it as a header, such as one
                // with a lower-case level.
                if (!PinsLogReader.TryReadHeaderFields(line, out int timeLength, out var time, out var level))
                {
                    AddLine(Decode(data, offset, count));
                    return;
                }

                // A possible match goes through the full parse, which checks again.
                if (level >= query.MinLevel
                    && (containsText == null || MayContain(line, containsText)))
                {
                    AddLine(Decode(data, offset, count));
                    return;
                }

                // The pending continuation lines belong to the rejected entry. They are dropped so
                // they are not attached to the next older header.
                continuation.Clear();
                SetOldestTime(line[..timeLength]);

                // Every earlier line is older still, so the scan can stop here.
                if (query.Since is { } since && time < since)
                {
                    ReachedSince = true;
                    Done = true;
                }
            }

            private bool MayContain(ReadOnlySpan<byte> line, string text)
            {
                // The worst-case character count means GetChars cannot run out of room; the buffer
                // grows at least twofold.
                int maxChars = Encoding.UTF8.GetMaxCharCount(line.Length);
                if (decoded.Length < maxChars)
                {
                    decoded = new char[Math.Max(maxChars, decoded.Length * 2)];
                }
                int count = Encoding.UTF8.GetChars(line, decoded);

                // A cheap check on the raw line; the full check runs on the parsed entry.
                if (decoded.AsSpan(0, count).Contains(text.AsSpan(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // The pending continuation lines become this entry's detail, which the full
                // check also searches.
                foreach (string entry in continuation)
                {
                    if (entry.Contains(text, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }

            private void SetOldestTime(ReadOnlySpan<byte> timeBytes)
            {
                // The time bytes were checked as digits and separators, so ASCII decoding is
                // exact, and 27 bytes fit the 32-character buffer.
                oldestTimeLength = Encoding.ASCII.GetChars(timeBytes, oldestTimeBuffer);
                oldestTime = null;
            }

            public void AddLine(string line)
            {
                if (Done)
                {
                    return;
                }

                if (!PinsLogReader.TryParseLine(line, out var entry))
                {
                    if (line.Length > 0)
                    {
                        // Index 0 holds the line furthest down the file, so the cap keeps the 60
                        // lines just below the header.
                        if (continuation.Count == MaxDetailLines)
                        {
                            continuation.RemoveAt(0);
                        }
                        continuation.Add(line);
                    }
                    return;
                }

                // The detail is taken before the Since check, so continuation is cleared even when
                // this entry ends the scan.
                string? detail = TakeDetail();

                // Oldest entry seen so far.
                oldestTime = entry!.Time;
                oldestTimeLength = -1;
                // An entry older than Since is not returned, and it stops the scan.
                if (query.Since is { } since && entry.ParsedTime is { } entryTime && entryTime < since)
                {
                    ReachedSince = true;
                    Done = true;
                    return;
                }

                entry = entry with { Detail = detail };
                if (!Matches(entry))
                {
                    return;
                }

                results.Add(entry);
                // A MaxEntries of zero or less still stops after one result.
                if (results.Count >= Math.Max(1, query.MaxEntries))
                {
                    Done = true;
                }
            }

            public IReadOnlyList<PinsLogEntry> Results()
            {
                // Results were gathered newest first; the reversed copy returns them in file
                // order.
                var ordered = results.ToList();
                ordered.Reverse();
                return ordered;
            }

            private string? TakeDetail()
            {
                if (continuation.Count == 0)
                {
                    return null;
                }
                // Reversing restores file order: lines gathered as c, b, a are joined as
                // "a\nb\nc".
                continuation.Reverse();
                string detail = Truncate(string.Join('\n', continuation), MaxDetailLength);
                continuation.Clear();
                return detail;
            }

            private bool Matches(PinsLogEntry entry)
            {
                if (entry.Level < query.MinLevel)
                {
                    return false;
                }
                // The level is checked first. The text search is then case-insensitive and covers
                // message, source, member and detail.
                if (string.IsNullOrWhiteSpace(query.Contains))
                {
                    return true;
                }

                string needle = query.Contains.Trim();
                return Contains(entry.Message, needle) || Contains(entry.Source, needle)
                    || Contains(entry.Member, needle) || Contains(entry.Detail, needle);
            }

            private static bool Contains(string? value, string text)
                => value != null && value.Contains(text, StringComparison.OrdinalIgnoreCase);
        }
    }
}
