/*
 * Replaces an ObservableCollection's contents: it clears the collection, then appends each item in
 * order, running the optional callback on an item before adding it.
 */
using System.Collections.ObjectModel;

namespace Dorbeza.Client.Linux.Extensions;

public static class ListExtensions
{
    public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items, Action<T>? onEachRow = null)
    {
        collection.Clear();
        foreach (var item in items)
        {
            onEachRow?.Invoke(item);
            collection.Add(item);
        }
    }
}
