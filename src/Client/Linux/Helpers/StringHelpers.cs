/*
 * Joins strings as an English list: "A", "A and B", or "A, B, and C"; an empty input gives an
 * empty string.
 */
using System.Text;

namespace Dorbeza.Client.Linux.Helpers;

public static class StringHelpers
{
    public static string JoinUserFriendly(IEnumerable<string> stringsEnum)
    {
        List<string> strings = stringsEnum.ToList();
        StringBuilder sb = new StringBuilder();
        if (strings.Count == 1)
        {
            sb.Append(strings[0]);
        }
        else if (strings.Count == 2)
        {
            sb.Append(strings[0]);
            sb.Append(" and ");
            sb.Append(strings[1]);
        }
        else
        {
            for (int i = 0; i < strings.Count; i++)
            {
                sb.Append(strings[i]);
                // Example: for a, b, c the loop appends ", " after a, ", and " after b and nothing
                // after c, giving "a, b, and c".
                if (i == strings.Count-2)
                {
                    sb.Append(", and ");
                }
                else if (i != strings.Count-1)
                {
                    sb.Append(", ");
                }
            }
        }

        return sb.ToString();
    }
}
