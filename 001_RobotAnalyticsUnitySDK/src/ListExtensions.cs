/*
 * Extension helpers that read a list's final element, sort a list in place by insertion, and
 * iterate any sequence with index and last-item flag.
 */
using System.Collections.Generic;

public static class ListExtensions
{
    public static T GetLastObject<T>(this List<T> list)
    {
        // An empty list gives index -1, so the indexer throws.
        return list[list.Count - 1];
    }
	
	public static void InsertionSort<T>(this List<T> list, System.Comparison<T> comparison) 
    {
        int n = list.Count;
        for (int i = 1; i < n; i++) 
        {
            T current = list[i];
            int j = i-1;
            // Strict > 0 keeps equal items in their original order, making the sort stable.
            while(j >= 0 && comparison(list[j], current) > 0)
            {
                list[j+1] = list[j];
                j--;
            }
            list[j+1] = current;
        }
    }

	/// <summary>
	/// Calls the action with each item, its index and whether it is the last one.
	/// </summary>
	public static void ForEach<T>(this IEnumerable<T> items, System.Action<T, int, bool> action)
	{
		// Buffering first gives the count needed to flag the last item; empty input never calls
		// the action.
		List<T> list = new List<T>(items);
		for (int i = 0; i < list.Count; i++)
		{
			action(list[i], i, i == list.Count - 1);
		}
	}
}
