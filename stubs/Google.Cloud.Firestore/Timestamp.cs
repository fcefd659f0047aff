// Stand-in for the Timestamp struct of the Google.Cloud.Firestore package.
namespace Google.Cloud.Firestore;

/// <summary>A point in time in UTC, kept to the tick (100 ns).</summary>
public readonly struct Timestamp : IEquatable<Timestamp>, IComparable<Timestamp>, IComparable
{
    /// <summary>
    /// Counts 100-nanosecond ticks, so any precision finer than a tick is lost; the library's
    /// Timestamp keeps seconds and nanoseconds separately and so holds whole nanoseconds.
    /// </summary>
    private readonly long _ticksSinceEpoch;

    private Timestamp(long ticksSinceEpoch) => _ticksSinceEpoch = ticksSinceEpoch;

    /// <summary>The kind of <paramref name="dateTime"/> must be Utc.</summary>
    public static Timestamp FromDateTime(DateTime dateTime) =>
        dateTime.Kind == DateTimeKind.Utc
            ? new Timestamp(dateTime.Ticks - DateTime.UnixEpoch.Ticks)
            : throw new ArgumentException("Conversion from DateTime to Timestamp requires the DateTime kind to be Utc", nameof(dateTime));

    public static Timestamp FromDateTimeOffset(DateTimeOffset dateTimeOffset) => FromDateTime(dateTimeOffset.UtcDateTime);

    public static Timestamp GetCurrentTimestamp() => FromDateTime(DateTime.UtcNow);

    /// <summary>Always of kind Utc.</summary>
    public DateTime ToDateTime() => new(DateTime.UnixEpoch.Ticks + _ticksSinceEpoch, DateTimeKind.Utc);

    public DateTimeOffset ToDateTimeOffset() => new(ToDateTime());

    public int CompareTo(Timestamp other) => _ticksSinceEpoch.CompareTo(other._ticksSinceEpoch);

    public int CompareTo(object? obj) => obj switch
    {
        null => 1,
        Timestamp other => CompareTo(other),
        _ => throw new ArgumentException("Can only compare with another Timestamp.", nameof(obj)),
    };

    public bool Equals(Timestamp other) => _ticksSinceEpoch == other._ticksSinceEpoch;

    public override bool Equals(object? obj) => obj is Timestamp other && Equals(other);

    public override int GetHashCode() => _ticksSinceEpoch.GetHashCode();

    public override string ToString() => ToDateTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'");

    public static bool operator ==(Timestamp left, Timestamp right) => left.Equals(right);
    public static bool operator !=(Timestamp left, Timestamp right) => !left.Equals(right);
    public static bool operator <(Timestamp left, Timestamp right) => left.CompareTo(right) < 0;
    public static bool operator <=(Timestamp left, Timestamp right) => left.CompareTo(right) <= 0;
    public static bool operator >(Timestamp left, Timestamp right) => left.CompareTo(right) > 0;
    public static bool operator >=(Timestamp left, Timestamp right) => left.CompareTo(right) >= 0;
}
