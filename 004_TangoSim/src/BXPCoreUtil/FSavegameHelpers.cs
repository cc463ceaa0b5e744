/*
 * Extension methods on FBinWriter and FBinReader that save lists, linked lists and dictionaries to
 * a binary stream and load them back, with caller-supplied delegates handling each element, key or
 * value. Each collection starts with a bool presence flag, so a null collection reads back as
 * null, followed by an int count. Reference-type elements and dictionary values get their own bool
 * flag before their data, while struct dictionary values are written bare. Each Write method must
 * be read back by its matching Read method with matching delegates, because the stream holds no
 * markers beyond these flags and counts.
 */
using System;

using System.Collections.Generic;



//=====================================================================================================================
// FSavegameHelpers
//=====================================================================================================================
public static class FSavegameHelpers
  {
    //--------------------------------------------------------------------------------------------------------------------
    public static void WriteList<T>(this FBinWriter writer, List<T> list, Action<FBinWriter, T> saveFunc) where T : class
      {
        // A null list writes only the false flag, and ReadList then returns null rather than an
        // empty list.
        if (list == null)
          {
            writer.Write(false);
            return;
          }

        writer.Write(true);

        // The count covers null items too: a three-item list with a null middle is written as
        // true, 3, true plus item, false, true plus item.
        int count = list.Count;
        writer.Write(count);
        for (int ii = 0; ii < count; ++ii)
          {
            T listItem = list[ii];
            if (listItem == null)
              {
                writer.Write(false);
                continue;
              }
            writer.Write(true);

            // saveFunc must write exactly what createAndLoadFunc will read back, or every later
            // field loses alignment.
            saveFunc(writer, list[ii]);
          }
      }

    //--------------------------------------------------------------------------------------------------------------------
    public static List<T> ReadList<T>(this FBinReader reader, Func<FBinReader, T> createAndLoadFunc) where T : class
      {
        // Reads the layout WriteList produces: presence flag, count, then a flag per item before
        // any item data.
        var shouldHaveList = reader.ReadBool();
        if (shouldHaveList == false)
          return null;

        // The count is not checked, so a negative value gives an empty list because the loop body
        // never runs.
        int count = reader.ReadInt();
        List<T> list = new List<T>();
        for (int ii = 0; ii < count; ++ii)
          {
            var shouldHaveValue = reader.ReadBool();
            if (shouldHaveValue)
              {
                T createdData = createAndLoadFunc(reader);
                // A loader that returns null for a present item aborts the whole list, and the
                // stream is left in the middle of the data.
                if (createdData == null)
                  return null; // bad.
                list.Add(createdData);
              }
            else
              {
                // Absent items are kept as null entries, so each item keeps the index it had when
                // written.
                list.Add(null);
              }
          }

        return list;
      }

    //--------------------------------------------------------------------------------------------------------------------
    public static void WriteLinkedList<T>(this FBinWriter writer, LinkedList<T> list, Action<FBinWriter, T> saveFunc) where T : class
      {
        if (list == null)
          {
            writer.Write(false);
            return;
          }

        writer.Write(true);

        int count = list.Count;
        writer.Write(count);

        // Items are written first to last, and ReadLinkedList appends with AddLast, so the order
        // survives a round trip.
        foreach (var item in list)
          {
            if (item == null)
              {
                writer.Write(false);
                continue;
              }
            writer.Write(true);
            saveFunc(writer, item);
          }
      }

    //--------------------------------------------------------------------------------------------------------------------
    public static LinkedList<T> ReadLinkedList<T>(this FBinReader reader, Func<FBinReader, T> createAndLoadFunc) where T : class
      {
        // Same layout as ReadList, with a presence flag, count and per-item flags, read into a
        // LinkedList instead.
        var shouldHaveList = reader.ReadBool();
        if (shouldHaveList == false)
          return null;

        int count = reader.ReadInt();
        LinkedList<T> list = new LinkedList<T>();
        for (int ii = 0; ii < count; ++ii)
          {
            var shouldHaveValue = reader.ReadBool();
            if (shouldHaveValue)
              {
                T createdData = createAndLoadFunc(reader);
                if (createdData == null)
                  return null; // bad.
                list.AddLast(createdData);
              }
            else
              {
                // The cast picks the AddLast(T) overload, since a bare null would be ambiguous
                // with AddLast(LinkedListNode<T>).
                list.AddLast((T)null);
              }
          }
        return list;
      }

    //--------------------------------------------------------------------------------------------------------------------
    public static void WriteDictValType<K, V>(this FBinWriter writer, Dictionary<K, V> dict, Action<FBinWriter, K> saveKeyFunc, Action<FBinWriter, V> saveValueFunc)
      where V : struct
      {
        if (dict == null)
          {
            writer.Write(false);
            return;
          }

        writer.Write(true);

        int count = dict.Count;
        writer.Write(count);
        // Entries are written in the dictionary's enumeration order, and the reader rebuilds by
        // key, so it does not depend on that order.
        foreach (var kvp in dict)
          {
            saveKeyFunc(writer, kvp.Key);
   
            // V is a struct and can never be null, so no value flag is written and ReadDictValType
            // reads the value right after the key.
            var data = kvp.Value;
            saveValueFunc(writer, data);
          }
      }

    //--------------------------------------------------------------------------------------------------------------------
    public static void WriteDict<K, V>(this FBinWriter writer, Dictionary<K, V> dict, Action<FBinWriter, K> saveKeyFunc, Action<FBinWriter, V> saveValueFunc)
      where V : class
      {
        if (dict == null)
          {
            writer.Write(false);
            return;
          }

        writer.Write(true);

        // The layout is presence flag, count, then for each entry the key, a value flag and, when
        // the flag is true, the value.
        var count = dict.Count;
        writer.Write(count);
        foreach (var kvp in dict)
          {
            saveKeyFunc(writer, kvp.Key);

            var data = kvp.Value;

            // A null value writes only its flag after the key, so ReadDict restores the key with a
            // null value.
            if (data == null) // should never have null values in dicts, really.
              {
                writer.Write(false);
                continue;
              }
            writer.Write(true);
            saveValueFunc(writer, data);
          }
      }
    //--------------------------------------------------------------------------------------------------------------------
    public static Dictionary<K, V> ReadDict<K, V>(this FBinReader reader, Func<FBinReader, K> createAndLoadKeyFunc, Func<FBinReader, V> createAndLoadValueFunc)
      where V : class
      {
        var shouldHaveList = reader.ReadBool();
        if (shouldHaveList == false)
          return null;

        int count = reader.ReadInt();
        var dict = new Dictionary<K, V>();
        for (int ii = 0; ii < count; ++ii)
          {
            // The key is read before the value flag, matching WriteDict, which writes the key even
            // when its value is null.
            var key = createAndLoadKeyFunc(reader);

            var shouldHaveValue = reader.ReadBool();
            if (shouldHaveValue)
              {
                V createdData = createAndLoadValueFunc(reader);
                if (createdData == null)
                  return null; // bad.
                // An indexer is used, so a duplicate key in the data overwrites the earlier value
                // instead of throwing.
                dict[key] = createdData;
              }
            else
              {
                dict[key] = (V)null;
              }
          }

        return dict;
      }

    //--------------------------------------------------------------------------------------------------------------------
    public static Dictionary<K, V> ReadDictValType<K, V>(this FBinReader reader, Func<FBinReader, K> createAndLoadKeyFunc, Func<FBinReader, V> createAndLoadValueFunc) where V : struct
      {
        // Pairs only with WriteDictValType, whose entries have no value flag; reading WriteDict
        // output here would take each flag as the start of a value.
        var shouldHaveList = reader.ReadBool();
        if (shouldHaveList == false)
          return null;

        var count = reader.ReadInt();
        var dict = new Dictionary<K, V>();
        for (int ii = 0; ii < count; ++ii)
          {
            var key = createAndLoadKeyFunc(reader);

            V createdData = createAndLoadValueFunc(reader);
              // The indexer lets a duplicate key in the data replace the earlier value instead of
              // throwing.
              dict[key] = createdData;
          }
        return dict;
      }

  }
