/*
 * Stores cards by ID in two ways: a dense list, and maps from ID to card and from ID to list slot.
 * Add, removal and load keep all three in step. Removal fills the freed slot with the last card,
 * so list order is not kept. Snapshot walks the list, while normal enumeration walks the
 * dictionary.
 */
using System.Collections.Generic;

using BXPCoreUtil;

namespace TangoSim
{
	[SaveVersion(0)]
	public class FSimCardCollection : IEnumerable<FSimCard>, ISaveRef
	{
		protected Dictionary<int, FSimCard> mCardsByID = new Dictionary<int, FSimCard>();
		/// <summary>
		/// Maps each card ID to its position in mCards, so removal needs no list search.
		/// </summary>
		protected Dictionary<int, int> mSlotIndices = new Dictionary<int, int>();
		protected List<FSimCard> mCards = new List<FSimCard>();

		public void Add(FSimCard card)
		{
			mCardsByID[card.ID] = card;
			mSlotIndices[card.ID] = mCards.Count;
			mCards.Add(card);
		}
		public void RemoveByID(int id)
		{
			// Removing an unknown ID does nothing.
			if (!mCardsByID.Remove(id))
				return;

			// Swap-remove: for cards A, B, C in slots 0, 1, 2, removing A moves C into slot 0 and
			// updates its slot entry, leaving C, B.
			var idx = mSlotIndices[id];
			var end = mCards.Count - 1;
			
			mSlotIndices.Remove(id);
			if (idx != end)
			{
				mCards[idx] = mCards[end];
				mSlotIndices[mCards[idx].ID] = idx;
			}
			mCards.RemoveAt(end);
		}
		public void Remove(FSimCard card)
		{
			if (card == null) return;
			RemoveByID(card.ID);
		}
		public FSimCard GetByID(int id)
		{
			return mCardsByID.Get(id);
		}
		public void Clear()
		{
			mCardsByID.Clear();
			mSlotIndices.Clear();
			mCards.Clear();
		}

		/// <summary>
		/// Yields cards in list order by index, which after removals is not the order they were
		/// added.
		/// </summary>
		public IEnumerable<FSimCard> Snapshot
		{
			get
			{
				for (var i = 0; i < mCards.Count; ++i)
					yield return mCards[i];
			}
		}
		public IEnumerator<FSimCard> GetEnumerator()
		{
			foreach (var kvp in mCardsByID)
				yield return kvp.Value;
		}
		IEnumerator<FSimCard> IEnumerable<FSimCard>.GetEnumerator()
		{
			return GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		// SAVING AND LOADING.
		public void SaveInternal(FSavegameWriter writer)
		{
			writer.WriteRefList(mCards);
		}
		/// <summary>
		/// Only the list is saved; both ID maps are rebuilt here from each card's position in the
		/// loaded list.
		/// </summary>
		public void LoadInternal(FSavegameReader reader)
		{
			mCards = reader.ReadRefList<FSimCard>();
			
			for (var i = 0; i < mCards.Count; ++i)
			{
				var card = mCards[i];
				mCardsByID[card.ID] = card;
				mSlotIndices[card.ID] = i;
			}
		}
	}
}
