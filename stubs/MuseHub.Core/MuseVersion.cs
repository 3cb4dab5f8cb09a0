// Stand-in for the core downloader library, which cannot be had here: the version value type.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MuseHub.Core;

/// <summary>
/// A version major.minor.rev with an optional build number. Text form is "major.minor.rev".
/// </summary>
public readonly struct MuseVersion : IEquatable<MuseVersion>, IComparable<MuseVersion>, IComparable
{
    [JsonInclude] public readonly int Major;
    [JsonInclude] public readonly int Minor;
    [JsonInclude] public readonly int Rev;
    [JsonInclude] public readonly int Build;

    public MuseVersion(int major, int minor, int rev, int build = 0)
    {
        if (major < 0 || minor < 0 || rev < 0 || build < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(major), "Version parts cannot be negative.");
        }

        Major = major;
        Minor = minor;
        Rev = rev;
        Build = build;
    }

    public static MuseVersion Zero => default;

    /// <summary>
    /// Maps System.Version's Major.Minor.Build.Revision to Major.Minor.Rev.Build; missing parts are 0.
    /// </summary>
    public static MuseVersion FromVersion(Version version)
        => new(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));

    /// <summary>
    /// Accepts one to four dot-separated non-negative numbers, e.g. "1.2.3" or "2.0.0.0".
    /// </summary>
    public static bool TryParse(string? text, out MuseVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var parts = text.Trim().Split('.');
        if (parts.Length > 4)
        {
            return false;
        }

        var numbers = new int[4];
        for (var i = 0; i < parts.Length; i++)
        {
            if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i]))
            {
                return false;
            }
        }

        version = new MuseVersion(numbers[0], numbers[1], numbers[2], numbers[3]);
        return true;
    }

    public static MuseVersion Parse(string text)
        => TryParse(text, out var version) ? version : throw new FormatException($"'{text}' is not a version (expected major.minor.patch).");

    public string ToShortString() => $"{Major}.{Minor}.{Rev}";

    public override string ToString() => ToShortString();

    public int CompareTo(MuseVersion other)
    {
        var result = Major.CompareTo(other.Major);
        if (result == 0) result = Minor.CompareTo(other.Minor);
        if (result == 0) result = Rev.CompareTo(other.Rev);
        if (result == 0) result = Build.CompareTo(other.Build);
        return result;
    }

    public int CompareTo(object? obj) => obj is MuseVersion other ? CompareTo(other) : 1;

    public bool Equals(MuseVersion other) => CompareTo(other) == 0;

    public override bool Equals(object? obj) => obj is MuseVersion other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Major, Minor, Rev, Build);

    public static bool operator ==(MuseVersion left, MuseVersion right) => left.Equals(right);
    public static bool operator !=(MuseVersion left, MuseVersion right) => !left.Equals(right);
    public static bool operator <(MuseVersion left, MuseVersion right) => left.CompareTo(right) < 0;
    public static bool operator >(MuseVersion left, MuseVersion right) => left.CompareTo(right) > 0;
    public static bool operator <=(MuseVersion left, MuseVersion right) => left.CompareTo(right) <= 0;
    public static bool operator >=(MuseVersion left, MuseVersion right) => left.CompareTo(right) >= 0;

    /// <summary>
    /// Reads and writes a version as its text form, e.g. "1.2.3"; null reads as the zero version.
    /// </summary>
    public sealed class JsonConverter : System.Text.Json.Serialization.JsonConverter<MuseVersion>
    {
        public override MuseVersion Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return default;
            }

            var text = reader.GetString();
            return TryParse(text, out var version) ? version : throw new JsonException($"'{text}' is not a version.");
        }

        public override void Write(Utf8JsonWriter writer, MuseVersion value, JsonSerializerOptions options)
            => writer.WriteStringValue(value.ToString());
    }
}
