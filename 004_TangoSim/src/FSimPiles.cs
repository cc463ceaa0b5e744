using System;
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
	/// <summary>
	/// A player's cards in play: the draw pile, hand, discards and house powers, dealt from the
	/// player's deck when the game starts. Cards move between the piles; a played card goes to the
	/// discards, a played power stays in the powers pile and is marked played until the owner's
	/// next turn.
	/// </summary>
	[SaveVersion(0)]
	public class FSimPiles : ISaveRef
	{
		[SaveEnum]
		public enum DrawResults
		{
			Success,
			HandFull,
			OutOfSimCards,
		}

		public FSimPlayer Player { get; protected set; }
		public FSimDeck Deck { get; protected set; }
		/// <summary>A required deck (set by the map) is kept when a player's own deck is offered.</summary>
		protected bool mDeckRequired;

		protected List<FSimCard> mDrawPile = new List<FSimCard>();
		protected List<FSimCard> mHand = new List<FSimCard>();
		protected List<FSimCard> mDiscards = new List<FSimCard>();
		protected List<FSimCard> mPowers = new List<FSimCard>();
		protected List<int> mPlayedPowers = new List<int>();

		/// <summary>The top of the draw pile is its first card.</summary>
		public List<FSimCard> DrawPile { get { return mDrawPile; } }
		public List<FSimCard> Hand { get { return mHand; } }
		public List<FSimCard> Discards { get { return mDiscards; } }
		public List<FSimCard> Powers { get { return mPowers; } }

		public int HandLimit { get; protected set; }
		public int NumberCardsPlayed { get; protected set; }
		public int NumberPowersPlayed { get; protected set; }
		public int NumberDiscardsThisTurn { get; protected set; }
		/// <summary>The damage the last draw from an empty pile did; it grows by one each time.</summary>
		public int CurrentDrawBurnDamage { get; protected set; }
		public bool Mulliganed { get; protected set; }
		/// <summary>Cards drawn so far this turn (reset before each turn's deal).</summary>
		public int TurnDrawSequence { get; protected set; }

		public void Init()
		{
			Player = null;
			Deck = null;
			mDeckRequired = false;
			mDrawPile.Clear();
			mHand.Clear();
			mDiscards.Clear();
			mPowers.Clear();
			mPlayedPowers.Clear();
			HandLimit = 0;
			NumberCardsPlayed = 0;
			NumberPowersPlayed = 0;
			NumberDiscardsThisTurn = 0;
			CurrentDrawBurnDamage = 0;
			Mulliganed = false;
			TurnDrawSequence = 0;
		}

		/// <summary>Reads the player's Deck element as the deck to deal from.</summary>
		public bool LoadXml(XmlElement root)
		{
			Init();
			FSimDeck deck = FSimDeck.CreateFromXml(root, null);
			if (deck == null)
				return false;
			SetDeck(deck, root.GetAttrib("Required", false));
			return true;
		}

		/// <summary>
		/// Sets the deck to deal from; a deck the map required stays unless the new one is
		/// required too. A null deck changes nothing.
		/// </summary>
		public void SetDeck(FSimDeck deck, bool required)
		{
			if (deck == null || (mDeckRequired && !required))
				return;
			Deck = deck;
			mDeckRequired = required;
		}

		public void Dump(string indention, string indent, Action<string> log)
		{
			log(indention + "Piles: Deck=" + (Deck != null ? Deck.Name : "none") + ", DrawPile=" + mDrawPile.Count + ", Hand=" + mHand.Count +
				", Discards=" + mDiscards.Count + ", Powers=" + mPowers.Count + ", HandLimit=" + HandLimit + ", Played=" + NumberCardsPlayed);
			foreach (FSimCard card in mHand)
				log(indention + indent + "Hand: " + card.LogName);
			foreach (FSimCard card in mPowers)
				log(indention + indent + "Power: " + card.LogName + (HasPlayedPower(card.ID) ? " (played)" : ""));
		}

		// -------- dealing --------

		/// <summary>
		/// Makes the player's cards from the deck (house power cards to the powers pile, the rest
		/// shuffled into the draw pile unless the deck is stacked; "Random.Tag" entries become a
		/// random card with that tag), then the starting hand and powers the map names, then draws
		/// up to startingHandSize.
		/// </summary>
		public void StartGame(FSimPlayer player, int handLimit, int startingHandSize, List<string> startingHand, List<string> startingPowers, int startingPlayerID)
		{
			Player = player;
			HandLimit = handLimit;
			FSimWorld world = player.SimWorld;

			if (Deck != null)
			{
				foreach (string entry in Deck.Cards)
				{
					string cardName = entry;
					if (entry.StartsWith("Random."))
					{
						FSimProtoCard randomCard = FSimProtoCardManager.GetRandomProtoCardWithTag(entry.Substring("Random.".Length), world.Random, mDrawPile);
						if (randomCard == null)
							continue;
						cardName = randomCard.Name;
					}
					FSimCard card = world.CreateCard(cardName, player.Name);
					if (card == null)
						continue;
					card.Source = CardSource.PlayerDeck;
					if (card.IsTag("HousePowerCard"))
						mPowers.Add(card);
					else
						mDrawPile.Add(card);
				}
				if (!Deck.Stacked)
					mDrawPile.Shuffle(world.Random);
			}

			foreach (string cardName in startingPowers)
			{
				FSimCard card = world.CreateCard(cardName, player.Name);
				if (card != null)
				{
					card.Source = CardSource.NonPlayerDeck;
					mPowers.Add(card);
				}
			}
			foreach (string cardName in startingHand)
			{
				// A starting card is taken from the draw pile when the deck holds one, else made.
				FSimCard card = mDrawPile.Find(c => c.ProtoCardName == cardName);
				if (card != null)
					mDrawPile.Remove(card);
				else
				{
					card = world.CreateCard(cardName, player.Name);
					if (card == null)
						continue;
					card.Source = CardSource.NonPlayerDeck;
				}
				mHand.Add(card);
			}

			int drawn;
			DrawCards(startingHandSize - mHand.Count, null, true, out drawn);
		}

		public void OnStartTurn(int turnPlayerID)
		{
			if (Player == null || turnPlayerID != Player.ID)
				return;
			mPlayedPowers.Clear();
			NumberDiscardsThisTurn = 0;
			foreach (FSimCard card in AllCards())
				card.OnStartTurn(turnPlayerID);
		}

		public void OnEndTurn(int turnPlayerID)
		{
			foreach (FSimCard card in AllCards())
				card.OnEndTurn(turnPlayerID);
		}

		/// <summary>Starts the count of this turn's draws, before the turn's cards are dealt.</summary>
		public void PreDealAnalyticsTurnSequenceUpdate()
		{
			TurnDrawSequence = 0;
		}

		// -------- drawing --------

		public bool GetIsHandFull()
		{
			return mHand.Count >= HandLimit;
		}

		/// <summary>
		/// Draws up to count cards from the top of the draw pile (with tags, only cards that have
		/// them), stopping at the hand limit. Returns OutOfSimCards when the pile ran out first.
		/// </summary>
		public DrawResults DrawCards(int count, List<string> tags, bool silent, out int numberDrawn)
		{
			numberDrawn = 0;
			DrawResults result = DrawResults.Success;
			for (int i = 0; i < count; ++i)
			{
				if (GetIsHandFull())
				{
					result = DrawResults.HandFull;
					break;
				}
				FSimCard card = null;
				if (tags == null)
				{
					if (mDrawPile.Count > 0)
						card = mDrawPile[0];
				}
				else
					card = mDrawPile.Find(c => c.IsTags(Player, this, tags, 0));
				if (card == null)
				{
					result = DrawResults.OutOfSimCards;
					break;
				}
				mDrawPile.Remove(card);
				AddToHand(card);
				numberDrawn++;
			}
			if (!silent && numberDrawn > 0)
				SyncHand();
			return result;
		}

		public bool DrawNextCard(bool silent, out FSimCard drawnCard)
		{
			drawnCard = mDrawPile.Count > 0 ? mDrawPile[0] : null;
			if (drawnCard == null)
				return false;
			mDrawPile.RemoveAt(0);
			AddToHand(drawnCard);
			if (!silent)
				SyncHand();
			return true;
		}

		/// <summary>
		/// Draws a random card of the draw pile that has all the tags (as the target data's source
		/// sees them).
		/// </summary>
		public bool DrawRandomCardWithTags(bool silent, List<string> tags, FSimTargetData parms, out FSimCard drawnCard)
		{
			drawnCard = null;
			FSimPlayer referencePlayer = parms != null ? parms.GetSourcePlayer(Player.SimWorld) : null;
			List<FSimCard> matches = mDrawPile.FindAll(c => c.IsTags(referencePlayer ?? Player, this, tags, 0));
			if (matches.Count == 0)
				return false;
			drawnCard = matches[Player.SimWorld.Random.RangeIntExclusive(0, matches.Count, "FSimPiles.DrawRandomCardWithTags")];
			mDrawPile.Remove(drawnCard);
			AddToHand(drawnCard);
			if (!silent)
				SyncHand();
			return true;
		}

		/// <summary>
		/// Takes the latest discard back into the hand, passing over excludeID (the card being
		/// played, which is in the discards already).
		/// </summary>
		public bool DrawDiscard(bool silent, FSimID excludeID, out FSimCard drawnCard)
		{
			drawnCard = null;
			for (int i = mDiscards.Count - 1; i >= 0; --i)
			{
				if (mDiscards[i].SimID != excludeID)
				{
					drawnCard = mDiscards[i];
					mDiscards.RemoveAt(i);
					break;
				}
			}
			if (drawnCard == null)
				return false;
			AddToHand(drawnCard);
			if (!silent)
				SyncHand();
			return true;
		}

		/// <summary>
		/// In overtime each turn's deal brings extra cards, one for each screen credited.
		/// </summary>
		public void DrawOvertimeCard(int screensToCredit)
		{
			int drawn;
			if (DrawCards(screensToCredit, null, false, out drawn) == DrawResults.OutOfSimCards)
				TriggerBurnDamage();
		}

		/// <summary>
		/// A draw from the empty pile: the burn damage grows by one and the player's crystals
		/// take it.
		/// </summary>
		public void TriggerBurnDamage()
		{
			CurrentDrawBurnDamage++;
			Player.TakeDrawBurnDamage(CurrentDrawBurnDamage);
		}

		/// <summary>
		/// Makes a new card for the player and puts it in the hand, or with addToDeck shuffles it
		/// into the draw pile. Null when there is no such card.
		/// </summary>
		public FSimCard AddCardToHand(string cardName, bool silent, bool addToDeck, CardSource source)
		{
			FSimCard card = Player.SimWorld.CreateCard(cardName, Player.Name);
			if (card == null)
				return null;
			card.Source = source;
			if (addToDeck)
				mDrawPile.Insert(Player.SimWorld.Random.RangeInt(0, mDrawPile.Count, "FSimPiles.AddCardToHand"), card);
			else
				AddToHand(card);
			if (!silent)
				SyncHand();
			return card;
		}

		protected void AddToHand(FSimCard card)
		{
			mHand.Add(card);
			TurnDrawSequence++;
		}

		protected void SyncHand()
		{
			Player.SimWorld.AddVisCommand(new FVisCommandSyncHand(Player.SimID));
		}

		// -------- playing --------

		/// <summary>Moves a card from the hand to the discards.</summary>
		public bool PlayCard(int cardID)
		{
			FSimCard card = mHand.Find(c => c.ID == cardID);
			if (card == null)
				return false;
			mHand.Remove(card);
			mDiscards.Add(card);
			NumberCardsPlayed++;
			return true;
		}

		/// <summary>Takes back a played card (when its spell failed) into the hand.</summary>
		public bool UnplayCard(int cardID)
		{
			FSimCard card = mDiscards.Find(c => c.ID == cardID);
			if (card == null)
				return false;
			mDiscards.Remove(card);
			mHand.Add(card);
			NumberCardsPlayed--;
			return true;
		}

		/// <summary>Marks a house power played for this turn.</summary>
		public bool PlayPowerCard(int cardID)
		{
			if (!GetIsCardInPowers(cardID) || HasPlayedPower(cardID))
				return false;
			mPlayedPowers.Add(cardID);
			NumberPowersPlayed++;
			return true;
		}

		public bool HasPlayedPower(int cardID)
		{
			return mPlayedPowers.Contains(cardID);
		}

		/// <summary>The map allows discarding and no card was discarded this turn yet.</summary>
		public bool CanDiscard()
		{
			return Player != null && Player.SimWorld.DiscardAllowed && NumberDiscardsThisTurn == 0;
		}

		public bool DiscardCard(int cardID)
		{
			FSimCard card = mHand.Find(c => c.ID == cardID);
			if (card == null)
				return false;
			mHand.Remove(card);
			mDiscards.Add(card);
			NumberDiscardsThisTurn++;
			SyncHand();
			return true;
		}

		/// <summary>
		/// Once a game, and only where the map allows it: the hand goes back into the draw pile,
		/// which is shuffled, and as many cards are drawn again.
		/// </summary>
		public bool Mulligan()
		{
			if (Mulliganed || Player == null || !Player.SimWorld.MulliganAllowed)
				return false;
			MulliganEffect();
			Mulliganed = true;
			return true;
		}

		/// <summary>Reshuffles the hand into the draw pile and draws as many cards again.</summary>
		public void MulliganEffect()
		{
			int count = mHand.Count;
			mDrawPile.AddRange(mHand);
			mHand.Clear();
			mDrawPile.Shuffle(Player.SimWorld.Random);
			int drawn;
			DrawCards(count, null, false, out drawn);
		}

		// -------- finding cards --------

		public bool GetIsCardInHand(int cardID) { return mHand.Exists(c => c.ID == cardID); }
		public bool GetIsCardInHand(string protoCardName) { return mHand.Exists(c => c.ProtoCardName == protoCardName); }
		public bool GetIsCardInDiscards(int cardID) { return mDiscards.Exists(c => c.ID == cardID); }
		public bool GetIsCardInDrawPile(int cardID) { return mDrawPile.Exists(c => c.ID == cardID); }
		public bool GetIsCardInPowers(int cardID) { return mPowers.Exists(c => c.ID == cardID); }

		/// <summary>The card with that ID in the piles asked for (all of them by default), or null.</summary>
		public FSimCard GetCardByID(int cardID, bool powers = true, bool hand = true, bool discards = true, bool drawPile = true)
		{
			FSimCard card = null;
			if (powers)
				card = mPowers.Find(c => c.ID == cardID);
			if (card == null && hand)
				card = mHand.Find(c => c.ID == cardID);
			if (card == null && discards)
				card = mDiscards.Find(c => c.ID == cardID);
			if (card == null && drawPile)
				card = mDrawPile.Find(c => c.ID == cardID);
			return card;
		}

		protected IEnumerable<FSimCard> AllCards()
		{
			foreach (FSimCard card in mHand)
				yield return card;
			foreach (FSimCard card in mPowers)
				yield return card;
			foreach (FSimCard card in mDiscards)
				yield return card;
			foreach (FSimCard card in mDrawPile)
				yield return card;
		}

		/// <summary>Adds the IDs of every card of the piles that has the tags; false when none has.</summary>
		public bool GetCardSimIDs(FSimPlayer referencePlayer, List<string> tags, int tagsStartIndex, List<FSimID> r)
		{
			int before = r.Count;
			foreach (FSimCard card in AllCards())
			{
				if (card.IsTags(referencePlayer, this, tags, tagsStartIndex))
					r.Add(card.SimID);
			}
			return r.Count > before;
		}

		// -------- savegame --------

		public void SaveInternal(FSavegameWriter writer)
		{
			FSaveRef.WriteRef(writer, Player);
			FSaveRef.WriteRef(writer, Deck);
			writer.Write(mDeckRequired);
			FSaveRef.WriteRefList(writer, mDrawPile);
			FSaveRef.WriteRefList(writer, mHand);
			FSaveRef.WriteRefList(writer, mDiscards);
			FSaveRef.WriteRefList(writer, mPowers);
			writer.Write(mPlayedPowers);
			writer.Write(HandLimit);
			writer.Write(NumberCardsPlayed);
			writer.Write(NumberPowersPlayed);
			writer.Write(NumberDiscardsThisTurn);
			writer.Write(CurrentDrawBurnDamage);
			writer.Write(Mulliganed);
			writer.Write(TurnDrawSequence);
		}

		public void LoadInternal(FSavegameReader reader)
		{
			Player = FSaveRef.ReadRef<FSimPlayer>(reader);
			Deck = FSaveRef.ReadRef<FSimDeck>(reader);
			mDeckRequired = reader.ReadBool();
			mDrawPile = FSaveRef.ReadRefList<FSimCard>(reader);
			mHand = FSaveRef.ReadRefList<FSimCard>(reader);
			mDiscards = FSaveRef.ReadRefList<FSimCard>(reader);
			mPowers = FSaveRef.ReadRefList<FSimCard>(reader);
			mPlayedPowers = reader.ReadIntList(false);
			HandLimit = reader.ReadInt();
			NumberCardsPlayed = reader.ReadInt();
			NumberPowersPlayed = reader.ReadInt();
			NumberDiscardsThisTurn = reader.ReadInt();
			CurrentDrawBurnDamage = reader.ReadInt();
			Mulliganed = reader.ReadBool();
			TurnDrawSequence = reader.ReadInt();
		}
	}
}
