using System.Collections.Generic;

/// <summary>
/// A dictionary holding any number of values for each key.
/// </summary>
public class FMultiDictionary<TKey, TValue> : Dictionary<TKey, List<TValue>>
{
}
