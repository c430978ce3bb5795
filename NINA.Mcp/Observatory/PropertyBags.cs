using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace NINA.Mcp.Observatory;

/// <summary>
/// Copies a live value into a plain property bag, so an entry outlives the object it describes.
/// </summary>
/// <remarks>
/// Public readable properties are copied, with these protections: a depth bound to stop at, item and key
/// caps, a path of the containers currently being walked so a cycle is cut rather than followed forever
/// (a sibling container of the same type is walked independently), and a name exclusion list. A property
/// whose getter fails is left out of the bag.
/// </remarks>
public static class PropertyBags
{
    /// <summary>Depth beyond which a nested value is left out as <c>null</c>.</summary>
    public const int DefaultMaxDepth = 8;

    /// <summary>Cap on items per container or bag, which stops a large record from producing an unreadably large entry.</summary>
    public const int DefaultMaxItems = 500;

    /// <summary>
    /// Converts a live object to a JSON-friendly bag: an empty one for <c>null</c>, and a bag holding the
    /// converted value under <c>value</c> when it does not convert to a bag itself.
    /// </summary>
    public static Dictionary<string, object?> FromObject(object? value, IReadOnlyCollection<string>? exclude = null, int maxDepth = DefaultMaxDepth, int maxItems = DefaultMaxItems, int maxStringLength = int.MaxValue)
    {
        // Each call builds its own Options, so concurrent conversions never share a path or
        // exclusion set.
        var options = new Options(exclude, maxDepth, maxItems, maxStringLength);
        var converted = Convert(value, options, 0);
        return converted switch
        {
            null => new Dictionary<string, object?>(),
            Dictionary<string, object?> bag => bag,
            _ => new Dictionary<string, object?> { ["value"] = converted },
        };
    }

    /// <summary>The bags an entry carries when it lists things rather than describing one.</summary>
    public static List<IReadOnlyDictionary<string, object?>> FromList<T>(IEnumerable<T>? values, IReadOnlyCollection<string>? exclude = null, int maxDepth = DefaultMaxDepth, int maxItems = DefaultMaxItems, int maxStringLength = int.MaxValue)
        => values?.Select(value => FromObject(value, exclude, maxDepth, maxItems, maxStringLength)).ToList<IReadOnlyDictionary<string, object?>>() ?? [];

    /// <summary>
    /// Reflection runs once per type. GetOrAdd may run the factory twice under a race, which only
    /// costs a repeated lookup.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, PropertyInfo[]> PropertyCache = new();

    /// <summary>
    /// Converts any value to a JSON-serializable shape: scalars pass through, a container becomes a dictionary or a
    /// list, and a reference record becomes a camelCase property dictionary (depth- and size-bounded, with an
    /// ancestor path that cuts reference cycles).
    /// </summary>
    public static object? ToValue(object? value, IReadOnlyCollection<string>? exclude = null, int maxDepth = DefaultMaxDepth, int maxItems = DefaultMaxItems)
        => Convert(value, new Options(exclude, maxDepth, maxItems), 0);

    private static object? Convert(object? value, Options options, int depth)
    {
        if (value is null)
        {
            return null;
        }

        switch (value)
        {
            // Strings longer than the bound are cut, so one long text cannot swamp a result.
            case string text:
                return text.Length > options.MaxStringLength ? text[..options.MaxStringLength] + "…" : text;
            case bool:
                return value;
            case char c:
                return c.ToString();
            // JSON has no NaN or Infinity, and System.Text.Json rejects them by default, so they
            // become null.
            case double d:
                return double.IsFinite(d) ? d : null;
            case float f:
                return float.IsFinite(f) ? (double)f : null;
            // Integral types and decimal pass through unchanged, ulong included.
            case decimal or byte or sbyte or short or ushort or int or uint or long or ulong:
                return value;
            case Enum enumValue:
                return enumValue.ToString();
            case Guid guid:
                return guid.ToString();
            case DateTime dateTime:
                return ToIso(dateTime);
            case DateTimeOffset dateTimeOffset:
                return dateTimeOffset.ToString("o", CultureInfo.InvariantCulture);
            case TimeSpan timeSpan:
                // A duration becomes a number of seconds. One and a half minutes gives 90.
                return timeSpan.TotalSeconds;
            // Walking the public properties of a Type or Delegate would lead into reflection
            // metadata rather than the value's data.
            case Type or Delegate:
                return null;
        }

        // Scalars are returned before this check, so they survive at any depth. With a depth bound
        // of 1, a top-level object keeps its scalar properties, and its nested objects and lists
        // become null.
        if (depth >= options.MaxDepth)
        {
            return null;
        }

        // Value types are copied in place. A reference that appears twice in the host's model is walked
        // twice, but reaching it a second time through its own path would be the error.
        var isReference = !value.GetType().IsValueType;
        // Enter fails only when the same instance is already on the current path, which means a
        // cycle.
        if (isReference && !options.Enter(value))
        {
            return null;
        }

        try
        {
            // A dictionary is also enumerable, so it is checked first; otherwise it would become a
            // list of entries. Strings were returned earlier for the same reason.
            if (value is IDictionary dictionary)
            {
                return ConvertDictionary(dictionary, options, depth);
            }

            if (value is IEnumerable sequence)
            {
                return ConvertSequence(sequence, options, depth);
            }

            return ConvertObject(value, options, depth);
        }
        finally
        {
            // Leaving in finally keeps the path accurate if a nested conversion throws, so a later
            // sibling is not mistaken for a cycle.
            if (isReference)
            {
                options.Leave(value);
            }
        }
    }

    private static Dictionary<string, object?> ConvertDictionary(IDictionary dictionary, Options options, int depth)
    {
        var bag = new Dictionary<string, object?>(StringComparer.Ordinal);
        foreach (DictionaryEntry entry in dictionary)
        {
            // The cap counts stored keys. A null or empty key is skipped without counting, and two
            // keys that format to the same string leave only the later value.
            if (bag.Count >= options.MaxItems)
            {
                break;
            }

            var key = System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(key))
            {
                bag[key] = Convert(entry.Value, options, depth + 1);
            }
        }

        return bag;
    }

    private static List<object?> ConvertSequence(IEnumerable sequence, Options options, int depth)
    {
        var items = new List<object?>();
        foreach (var item in sequence)
        {
            if (items.Count >= options.MaxItems)
            {
                break;
            }

            items.Add(Convert(item, options, depth + 1));
        }

        return items;
    }

    private static Dictionary<string, object?> ConvertObject(object value, Options options, int depth)
    {
        var bag = new Dictionary<string, object?>(StringComparer.Ordinal);
        foreach (var property in PropertyCache.GetOrAdd(value.GetType(), ReadableProperties))
        {
            if (bag.Count >= options.MaxItems)
            {
                break;
            }

            if (options.IsExcluded(property.Name))
            {
                continue;
            }

            object? propertyValue;
            try
            {
                propertyValue = property.GetValue(value);
            }
            catch (Exception exception) when (exception is TargetInvocationException or NotSupportedException or InvalidOperationException)
            {
                // A property that cannot be read is left out rather than reported as null, which would
                // be indistinguishable from a property that is genuinely empty.
                continue;
            }

            bag[JsonNamingPolicy.CamelCase.ConvertName(property.Name)] = Convert(propertyValue, options, depth + 1);
        }

        return bag;
    }

    private static PropertyInfo[] ReadableProperties(Type type)
        => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(property => property.CanRead && property.GetIndexParameters().Length == 0 && property.GetMethod is { IsPublic: true } && !property.PropertyType.IsByRefLike && !property.PropertyType.IsPointer)
            .ToArray();

    /// <summary>
    /// A path of the containers being walked: a container is excluded while it is anywhere on it,
    /// and the path shrinks again once Convert no longer holds a reference above it.
    /// </summary>
    /// <remarks>
    /// Keyed by reference equality, so a type that overrides <c>Equals</c> and yields an equal but distinct
    /// instance of itself is not mistaken for a cycle.
    /// </remarks>
    private sealed class Options(IReadOnlyCollection<string>? exclude, int maxDepth, int maxItems, int maxStringLength = int.MaxValue)
    {
        /// <summary>
        /// Exclusions match the CLR property name, case-insensitively, before it is camelCased.
        /// </summary>
        private readonly HashSet<string> excluded = exclude is null
            ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            : new HashSet<string>(exclude, StringComparer.OrdinalIgnoreCase);

        private readonly HashSet<object> path = new(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// At least 1, so the top-level value is always converted. A cap of 0 yields empty
        /// containers and bags.
        /// </summary>
        public int MaxDepth { get; } = Math.Max(1, maxDepth);

        public int MaxItems { get; } = Math.Max(0, maxItems);

        public int MaxStringLength { get; } = Math.Max(0, maxStringLength);

        public bool IsExcluded(string name) => excluded.Contains(name);

        public bool Enter(object value) => path.Add(value);

        public void Leave(object value) => path.Remove(value);
    }

    /// <summary>
    /// Writes a time as an ISO 8601 UTC timestamp.
    /// </summary>
    private static string ToIso(DateTime time)
    {
        DateTime utc = time.Kind switch
        {
            DateTimeKind.Utc => time,
            DateTimeKind.Local => time.ToUniversalTime(),
            // Unspecified carries no offset of its own and is taken as UTC as it stands.
            _ => DateTime.SpecifyKind(time, DateTimeKind.Utc),
        };

        return utc.ToString("o", CultureInfo.InvariantCulture);
    }
}
