/*
 * Formats byte counts and transfer rates with decimal units, 1000 per step, and turns durations
 * into localized text. The byte helpers choose the largest unit whose absolute value is at least 1
 * and round with Math.Round's default to-even rule.
 */
using System.Text;

namespace Dorbeza.Client.Linux.Helpers;

public static class UnitHelpers
{
    public static (double value, string unit) GetFriendlyByteString(double bytes, int digits = 2)
    {
        double kbytes = bytes / 1000.0;
        double mbytes = bytes / 1000.0 / 1000.0;
        double gbytes = bytes / 1000.0 / 1000.0 / 1000.0;
        double tbytes = bytes / 1000.0 / 1000.0 / 1000.0 / 1000.0;

        // Example: 1,500,000 bytes gives mbytes = 1.5 and returns (1.5, "MB"); 999 bytes falls
        // through to (999, "B").
        if (Math.Abs(tbytes) >= 1)
        {
            return (Math.Round(tbytes, digits), "TB");
        }
        else if (Math.Abs(gbytes) >= 1)
        {
            return (Math.Round(gbytes, digits), "GB");
        }
        else if (Math.Abs(mbytes) >= 1)
        {
            return (Math.Round(mbytes, digits), "MB");
        }
        else if (Math.Abs(kbytes) >= 1)
        {
            return (Math.Round(kbytes, digits), "KB");
        }
        else
        {
            return (Math.Round(bytes, digits), "B");
        }
    }
    
    /// <summary>
    /// Uses the TimeSpan components, so a zero component is skipped and does not count toward
    /// maxUnits. Example: 1 day 3 hours 20 minutes with maxUnits 2 gives "1 day, 3 hours", while 90
    /// seconds gives "1 minute, 30 seconds".
    /// </summary>
    public static string GetFriendlyTimeSpan(TimeSpan timespan, int maxUnits = 2)
    {
        StringBuilder str = new StringBuilder();
        int unitsUsed = 0;
        if (timespan.Days == 1 && unitsUsed < maxUnits)
        {
            str.Append(timespan.Days).Append(' ').Append(L.Localize("day")).Append(", ");
            unitsUsed++;
        }
        else if (timespan.Days > 1 && unitsUsed < maxUnits)
        {
            str.Append(timespan.Days).Append(' ').Append(L.Localize("days")).Append(", ");
            unitsUsed++;
        }
        
        if (timespan.Hours == 1 && unitsUsed < maxUnits)
        {
            str.Append(timespan.Hours).Append(' ').Append(L.Localize("hour")).Append(", ");
            unitsUsed++;
        }
        else if (timespan.Hours > 1 && unitsUsed < maxUnits)
        {
            str.Append(timespan.Hours).Append(' ').Append(L.Localize("hours")).Append(", ");
            unitsUsed++;
        }
        
        if (timespan.Minutes == 1 && unitsUsed < maxUnits)
        {
            str.Append(timespan.Minutes).Append(' ').Append(L.Localize("minute")).Append(", ");
            unitsUsed++;
        }
        else if (timespan.Minutes > 1 && unitsUsed < maxUnits)
        {
            str.Append(timespan.Minutes).Append(' ').Append(L.Localize("minutes")).Append(", ");
            unitsUsed++;
        }
        
        if (timespan.Seconds == 1 && unitsUsed < maxUnits)
        {
            str.Append(timespan.Seconds).Append(' ').Append(L.Localize("second")).Append(", ");
        }
        else if (timespan.Seconds > 1 && unitsUsed < maxUnits)
        {
            str.Append(timespan.Seconds).Append(' ').Append(L.Localize("seconds")).Append(", ");
        }
        
        // Removes the trailing separator; a zero or negative span produces an empty string.
        return str.ToString().TrimEnd(',', ' ');
    }
    
    /// <summary>
    /// Uses the same thresholds with per-second units; for example, 2,500 B/s returns (2.5,
    /// "KB/s").
    /// </summary>
    public static (double value, string unit) GetFriendlyBytesSpeed(double bytesPerSecond, int digits = 2)
    {
        double kbytes = bytesPerSecond / 1000.0;
        double mbytes = bytesPerSecond / 1000.0 / 1000.0;
        double gbytes = bytesPerSecond / 1000.0 / 1000.0 / 1000.0;
        double tbytes = bytesPerSecond / 1000.0 / 1000.0 / 1000.0 / 1000.0;

        if (Math.Abs(tbytes) >= 1)
        {
            return (Math.Round(tbytes, digits), "TB/s");
        }
        else if (Math.Abs(gbytes) >= 1)
        {
            return (Math.Round(gbytes, digits), "GB/s");
        }
        else if (Math.Abs(mbytes) >= 1)
        {
            return (Math.Round(mbytes, digits), "MB/s");
        }
        else if (Math.Abs(kbytes) >= 1)
        {
            return (Math.Round(kbytes, digits), "KB/s");
        }
        else
        {
            return (Math.Round(bytesPerSecond, digits), "B/s");
        }
    }
}
