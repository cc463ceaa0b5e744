/*
 * Keeps an ordered list of inventory entries, gives entries it creates rising IDs, and writes the
 * list and the next ID to XML and reads them back. Lookups by ID or name scan the list in order
 * and return the first match, so with duplicate names only the first entry is found or reduced.
 * Load clears everything first, then reads the NextItemID attribute and the Item children of an
 * Items child, which is the layout Save writes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class FInventory
{
	public FInventory()
	{
	}

	public List<FInventoryItem> Items { get { return mItems; } }

	public void Clear()
	{
		mNextItemID = 0;
		mItems.Clear();
	}

	/// <summary>
	/// The entry takes the current counter value and the counter then advances, so IDs run 0, 1, 2
	/// until Clear or Load resets it; each new entry starts with a count of one and a fresh seed.
	/// </summary>
	protected FInventoryItem CreateItem(string name)
	{
		FInventoryItem newItem = new FInventoryItem();
		newItem.Name = name;
		newItem.ID = mNextItemID;
		newItem.InitializeSeed();
		newItem.Count = 1;
		mItems.Add(newItem);
		mNextItemID++;
		return newItem;
	}

	public FInventoryItem GetItem(int id)
	{
		for(int i = 0; i < mItems.Count; i++)
		{
			if( mItems[i].ID == id )
			{
				return mItems[i];
			}
		}
		return null;
	}

	public FInventoryItem GetItem(string itemName)
	{
		for(int i = 0; i < mItems.Count; i++)
		{
			if( mItems[i].Name == itemName )
			{
				return mItems[i];
			}
		}
		return null;
	}

	public bool RemoveItem(string itemName, int count)
	{
		FInventoryItem removeFrom = GetItem(itemName);
		if(removeFrom == null)
		{
			return false;
		}
		// Asking for as many as the entry holds, or more, removes the whole entry rather than
		// leaving a zero or negative count; holding 3, removing 5 drops it, removing 2 leaves 1.
		if(removeFrom.Count <= count)
		{
			mItems.Remove(removeFrom);
		}
		else
		{
			removeFrom.Count -= count;
		}
		return true;
	}

	/// <summary>
	/// Entries that share a name count once; an empty list gives 0.
	/// </summary>
	public int GetUniqueItemCount()
	{
		List<string> found = new List<string>();
		for(int i = 0; i < mItems.Count; i++)
		{
			if( !found.Contains(mItems[i].Name) )
			{
				found.Add(mItems[i].Name);
			}
		}
		return found.Count;
	}

	public int GetItemCount(string itemName)
	{
		for(int i = 0; i < mItems.Count; i++)
		{
			if( mItems[i].Name == itemName )
			{
				return mItems[i].Count;
			}
		}
		return 0;
	}

	/// <summary>
	/// With a parent name, everything goes under a new child of that name, and Load needs the same
	/// name as findParentName to read it back.
	/// </summary>
	public void Save(XmlElement root, string createParentName = null)
	{
		if( !string.IsNullOrEmpty(createParentName) )
		{
			root = root.AddChild(createParentName);
		}

		root.AddAttribute("NextItemID", mNextItemID);

		XmlElement itemsRoot = root.AddChild("Items");
		foreach(FInventoryItem item in mItems)
		{
			item.Save(itemsRoot, "Item");
		}
	}

	public void Load(XmlElement root, string findParentName = null)
	{
		if( root == null )
		{
			return;
		}

		Clear();

		if( !string.IsNullOrEmpty(findParentName) )
		{
			root = root.GetChild(findParentName);
			if( root == null )
			{
				return;
			}
		}

		// Restores the counter, so IDs handed out after loading continue from the saved value
		// instead of restarting at 0.
		mNextItemID = root.GetAttrib("NextItemID", 0);

		foreach(XmlElement node in root.Elements(null))
		{
			if( node.Name == "Items" )
			{
				LoadItems(node);
			}
		}
	}

	public void LoadItems(XmlElement root)
	{
		if( root == null )
		{
			return;
		}

		foreach(XmlElement node in root.Elements(null))
		{
			if( node.Name == "Item" )
			{
				// LoadItems appends without clearing; Load clears before calling it, but direct
				// callers keep their existing entries.
				FInventoryItem item = FInventoryItem.CreateFromXml(node);
				if( item != null )
				{
					mItems.Add(item);
				}
			}
		}
	}

	protected int mNextItemID = 0;
	protected List<FInventoryItem> mItems = new List<FInventoryItem>();
}
