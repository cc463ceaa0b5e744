/*
 * Extension methods that merge one stats collection into another in place. For dictionaries each
 * key keeps the larger value; for lists only elements not already present are appended. A null
 * source leaves the target unchanged.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
 
 
public static class FStatCollectionUtil { 
	 
	public static void ConsolidateStats<TKey>(this Dictionary<TKey, ulong> dictionary, Dictionary<TKey, ulong> newDictionary) { 
		if(dictionary == null) { 
			dictionary = new Dictionary<TKey, ulong>(); 
		} 
 
		if(newDictionary == null) { 
			return; 
		} 
 
		foreach(KeyValuePair<TKey, ulong> lPair in newDictionary) { 
			if(dictionary.ContainsKey(lPair.Key) == true) { 
				// Example: target {a: 5} merged with {a: 3, b: 2} becomes {a: 5, b: 2}.
				if(lPair.Value > dictionary[lPair.Key]) { 
					dictionary[lPair.Key] = lPair.Value; 
				} 
			} else { 
				dictionary.Add(lPair.Key, lPair.Value); 
			} 
		} 
	} 
 
	public static void ConsolidateStats<TKey>(this List<TKey> list, List<TKey> newList) { 
		if(list == null) { 
			list = new List<TKey>(); 
		} 
 
		if(newList == null) { 
			return; 
		} 
 
		for(int i = 0; i < newList.Count; ++i) { 
			if(list.Contains(newList[i]) == false) { 
				list.Add(newList[i]); 
			} 
		} 
	}	 
} 
