/*
 * Mirrors one simulation player for the visual layer. The sim player is found again on each
 * SimPlayer access by asking the vis world's sim world for the stored ID, so live reads such as
 * names, faction, ranked score and ally checks follow the simulation. Mana, pop, pile counts and
 * similar fields are snapshots filled by InitToSimPlayer and can then be set through their public
 * setters. The constructor runs Init before storing world and ID, because Init clears both. The
 * player also tracks its registered vis units and accumulates turn and wait times for the game
 * record.
 */
using System.Collections.Generic;
using TangoMeta;
using TangoSim;

public class FVisPlayer
{
	public int LastManaCommand = -1;

	/// <summary>
	/// Units registered through AddVisUnit, without duplicates; UpdateCrystals walks this list.
	/// </summary>
	protected List<FVisUnit> mVisUnits = new List<FVisUnit>();

	public FVisPlayer(FVisWorld world, int id)
	{
		Init();

		VisWorld = world;
		ID = id;
		InitToSimPlayer();
	}

	public FVisWorld VisWorld
	{
		get; protected set;
	}

	public int ID
	{
		get; protected set;
	}

	public string Name
	{
		get; protected set;
	}
	
	public string GuildTag
	{
		get; protected set;
	}
	
	public string GuildName
	{
		get; protected set;
	}

	public string VisibleNameWithGuildTag
	{
		get
		{
			// Reads the live guild tag from the sim player, not the GuildTag snapshot, and formats
			// it with the visible name through Guild.Member.Name.
			if( !string.IsNullOrEmpty(SimPlayer.GuildTag) )
			{
				return FLoc.Format("Guild.Member.Name",SimPlayer.GuildTag,VisibleName);
			}
			
			return VisibleName;
		}
	}
	
	public string FriendlyNameWithGuildTag
	{
		get
		{
			if( !string.IsNullOrEmpty(SimPlayer.GuildTag) )
			{
				return FLoc.Format("Guild.Member.Name",SimPlayer.GuildTag,FriendlyName);
			}
			
			return FriendlyName;
		}
	}

	public string VisibleName
	{
		get
		{
			if (SimPlayer == null)
				return null;

			// Names containing Loc. are localization keys: every Loc. occurrence is stripped and
			// the rest is looked up, e.g. Loc.AI.Name becomes the key AI.Name.
			if (!SimPlayer.VisibleName.Contains("Loc."))
				return SimPlayer.VisibleName;

			string str = SimPlayer.VisibleName.Replace("Loc.", string.Empty);
			return FLoc.GetString(str, false);
		}
	}
	
	public string FriendlyName
	{
		get
		{
		 	return FPlayerMeta.GetUserFriendlyName(VisibleName);
		}
	}

	public string Avatar
	{
		get
		{
			// Sources are tried in order until one gives a non-empty icon: the proto avatar for
			// AvatarDBID, then the raw AvatarString, then the local player's current meta avatar
			// when this is the control player, then the deck faction's default.
			string avatarIcon = string.Empty;

			if (SimPlayer != null)
			{
				FMetaProtoAvatar protoAvatar = FMeta.AvatarManager.GetProtoAvatar(SimPlayer.AvatarDBID);
				if (protoAvatar != null)
				{
					avatarIcon = protoAvatar.Icon;
				}
				else if (!string.IsNullOrEmpty(SimPlayer.AvatarString))
				{
					avatarIcon = SimPlayer.AvatarString;
				}
			}

			if (string.IsNullOrEmpty(avatarIcon))
			{
				if (FApp.VisWorld.ControlPlayer == SimPlayer && FApp.PlayerMeta != null)
					avatarIcon = FApp.PlayerMeta.GetCurrentAvatarIcon();
			}

			// The faction default is used only when there is a sim player
			// with a deck.
			if(string.IsNullOrEmpty(avatarIcon) && SimPlayer != null && SimPlayer.Piles != null && SimPlayer.Piles.Deck != null)
			{
				FSimFaction faction = FSimFactionManager.GetFactionByDBID(SimPlayer.Piles.Deck.FactionID);
				if (faction != null && !string.IsNullOrEmpty(faction.DefaultAvatar)) 
				{
					avatarIcon = faction.DefaultAvatar;
				}
			}

			return avatarIcon;
		}
	}

	public int FactionID
	{
		get
		{
			if (SimPlayer != null)
			{
				return SimPlayer.FactionID;
			}
			return -1;
		}
	}

	public int UIFactionID
	{
		get
		{
			// If no faction is found for the ID, UI faction 0 is returned.
			FSimFaction faction = FSimFactionManager.GetFactionByDBID(FactionID);
			if (faction == null)
			{
				return 0;
			}
			return faction.UIFactionID;
		}
	}

	public int Mana
	{
		get; set;
	}

	public int ManaCap
	{
		get; set;
	}

	public int ManaPerTurn
	{
		get
		{
			// Read live from the sim player, unlike Mana and ManaCap, which are snapshots.
			if (SimPlayer == null) return 0;
			return SimPlayer.ManaPerTurn.Value;
		}
	}

	public int PopCount
	{
		get; set;
	}

	public int PopCap
	{
		get; set;
	}

	public int BaseDamageBonus
	{
		get; set;
	}

	public int HeroMoveRangeBonus
	{
		get; set;
	}

	public int HeroMaximumRangeBonus
	{
		get; set;
	}

	public int CrystalHitpoints
	{
		get; set;
	}

	public string DeckName
	{
		get; set;
	}

	public int NumberCardsInDrawPile
	{
		get; set;
	}

	public int NumberCardsInHand
	{
		get; set;
	}

	public int NumberCardsInDiscards
	{
		get; set;
	}

	public int HandLimit
	{
		get; set;
	}

	public int NumberCardsPlayed
	{
		get; set;
	}

	public int NumberPowersPlayed
	{
		get; set;
	}

	public int NumberDiscardsThisTurn
	{
		get; set;
	}

	public bool Mulliganed
	{
		get; set;
	}

	public int DrawBurnDamage
	{
		get; set;
	}

	public Fix64 TurnTime
	{
		get; protected set;
	}

	public Fix64 WaitTime
	{
		get; protected set;
	}

	public int ArmorDamageTaken
	{
		get; set;
	}

	public int DamageTaken
	{
		get; set;
	}

	protected string mAutoHintCardName = string.Empty;
	public string AutoHintCardName
	{
		get
		{
			return mAutoHintCardName;
		}
		set
		{
			mAutoHintCardName = value;

			// The value is stored before the hand is refreshed; an empty name makes the hand
			// re-check highlights, a non-empty one calls DisableCardHighlight with that card name.
			if (FApp.PageVisWorld != null && FApp.PageVisWorld.SelfPlayerHand != null)
			{
				if (string.IsNullOrEmpty(value))
				{
					FApp.PageVisWorld.SelfPlayerHand.CheckCardHighlight();
				}
				else
				{
					FApp.PageVisWorld.SelfPlayerHand.DisableCardHighlight(value);
				}
			}
		}
	}

	/// <summary>
	/// The rank the player's ranked score gives.
	/// </summary>
	public int Rank
	{
		get { return TangoMeta.FMeta.GetRank(RankedScore); }
	}

	public int RankedScore
	{
		get 
		{ 
			// Non-human players always report score 0, so Rank is computed from 0 for them.
			if (SimPlayer == null || !IsHuman) return 0;
			return SimPlayer.RankedScore;
		}
	}

	public int VictoryPoints
	{
		get
		{
			int victoryPoints = 0;
			if (SimPlayer != null)
			{
				victoryPoints = SimPlayer.VictoryPoints;
			}
			return victoryPoints;
		}
	}

	/// <summary>
	/// Looked up on every access, so it becomes null as soon as the vis world or its sim world is
	/// gone.
	/// </summary>
	public TangoSim.FSimPlayer SimPlayer
	{
		get
		{
			if (VisWorld == null || VisWorld.SimWorld == null) return null;
			return VisWorld.SimWorld.GetPlayer(ID);
		}
	}

	public bool IsWorld
	{
		get
		{
			TangoSim.FSimPlayer simPlayer = SimPlayer;
			if (simPlayer == null)
			{
				return false;
			}
			return simPlayer.IsWorld;
		}
	}

	public bool IsHuman
	{
		get
		{
			TangoSim.FSimPlayer simPlayer = SimPlayer;
			if (simPlayer == null)
			{
				return false;
			}
			return simPlayer.IsHuman;
		}
	}

	public bool IsAI
	{
		get
		{
			TangoSim.FSimPlayer simPlayer = SimPlayer;
			if (simPlayer == null)
			{
				return false;
			}
			return simPlayer.IsAI;
		}
	}

	public override string ToString()
	{
		if (VisibleName != null)
		{
			return "VisPlayer" + ID + "(" + VisibleName + ")";
		}

		return "VisPlayer" + ID;
	}

	/// <summary>
	/// Resets identity and counters, including ID to -1 and VisWorld to null; DeckName,
	/// DrawBurnDamage, LastManaCommand and AutoHintCardName keep their values.
	/// </summary>
	public void Init()
	{
		VisWorld = null;
		ID = -1;
		Name = string.Empty;
		GuildTag = string.Empty;
		GuildName = string.Empty;

		Mana = 0;
		ManaCap = 0;
		PopCount = 0;
		PopCap = 0;
		BaseDamageBonus = 0;
		HeroMoveRangeBonus = 0;
		HeroMaximumRangeBonus = 0;
		CrystalHitpoints = 0;

		NumberCardsInDrawPile = 0;
		NumberCardsInHand = 0;
		NumberCardsInDiscards = 0;
		HandLimit = 0;
		NumberCardsPlayed = 0;
		NumberPowersPlayed = 0;
		NumberDiscardsThisTurn = 0;
		Mulliganed = false;

		TurnTime = Fix64.Zero;
		WaitTime = Fix64.Zero;

		ArmorDamageTaken = 0;
		DamageTaken = 0;
	}

	public void InitToSimPlayer()
	{
		// Copies a snapshot from the sim player; nothing changes when it cannot be found.
		FSimPlayer simPlayer = SimPlayer;
		if (simPlayer == null)
		{
			return;
		}

		Name = simPlayer.Name;
		GuildTag = simPlayer.GuildTag;
		GuildName = simPlayer.GuildName;

		Mana = simPlayer.Mana;
		ManaCap = simPlayer.ManaCap.Value;
		PopCount = simPlayer.PopCount;
		PopCap = simPlayer.PopCap.Value;
		BaseDamageBonus = SimPlayer.BaseDamageBonus.Value;
		HeroMoveRangeBonus = SimPlayer.HeroMoveRangeBonus.Value;
		HeroMaximumRangeBonus = SimPlayer.HeroMaximumRangeBonus.Value;
		CrystalHitpoints = simPlayer.CrystalHitpoints;

		// Pile-based fields, and DeckName when a deck exists, keep their previous values when the
		// sim player has no piles.
		if (simPlayer.Piles != null)
		{
			if (simPlayer.Piles.Deck != null)
			{
				DeckName = simPlayer.Piles.Deck.Name;
			}
			NumberCardsInDrawPile = simPlayer.Piles.DrawPile.Count;
			NumberCardsInHand = simPlayer.Piles.Hand.Count;
			NumberCardsInDiscards = simPlayer.Piles.Discards.Count;
			HandLimit = simPlayer.Piles.HandLimit;
			NumberCardsPlayed = simPlayer.Piles.NumberCardsPlayed;
			NumberPowersPlayed = simPlayer.Piles.NumberPowersPlayed;

			Mulliganed = simPlayer.Piles.Mulliganed;
		}
	}

	public FGameRecordPlayer CreateGameRecordPlayer(FSimPlayer.Alliances alliance)
	{
		// Requires a sim player, since Type and GameTime are read from it without a null check;
		// card counts are copied only when piles exist.
		FGameRecordPlayer gameRecordPlayer = new FGameRecordPlayer();

		gameRecordPlayer.Name = VisibleName;
		gameRecordPlayer.Alliance = alliance;
		gameRecordPlayer.PlayerType = SimPlayer.Type;

		gameRecordPlayer.MyGameTime = SimPlayer.GameTime;
		gameRecordPlayer.MyTurnTime = TurnTime;
		gameRecordPlayer.MyWaitTime = WaitTime;
		gameRecordPlayer.MyVictoryPoints = VictoryPoints;
		gameRecordPlayer.ArmorDamageTaken = ArmorDamageTaken;
		gameRecordPlayer.DamageTaken = DamageTaken;
		if (SimPlayer.Piles != null)
		{
			gameRecordPlayer.CardsPlayed = SimPlayer.Piles.NumberCardsPlayed;
			gameRecordPlayer.PowersPlayed = SimPlayer.Piles.NumberPowersPlayed;
		}

		return gameRecordPlayer;
	}

	public bool CanDoMoreOnTurn(bool countGearOnEnemy, out bool movesAvailable, out bool cardsAvailable)
	{
		movesAvailable = false;
		cardsAvailable = false;

		FSimPlayer simPlayer = SimPlayer;
		if (simPlayer == null) return false;

		// Stops at the first unit that can still act; card availability is checked regardless, so
		// both out values are filled independently.
		for (int i = 0; i < simPlayer.SearchableUnits.Count; i++)
		{
			FSimUnit playerUnit = simPlayer.SearchableUnits[i];
			if (playerUnit.GetCanDoAnything(true, false))
			{
				movesAvailable = true;
				break;
			}
		}

		cardsAvailable = simPlayer.CanPlayAnyCards(FRandom.Generic, countGearOnEnemy);

		return movesAvailable || cardsAvailable;
	}

	public bool CanMulligan()
	{
		if (SimPlayer == null)
		{
			return false;
		}

		return SimPlayer.CanMulligan();
	}

	public bool CanDiscard()
	{
		FSimPlayer simPlayer = SimPlayer;
		// Discarding needs a sim world that allows it, this player's turn, and no discard yet this
		// turn, i.e. NumberDiscardsThisTurn equal to 0.
		if (simPlayer == null || simPlayer.SimWorld == null || !simPlayer.SimWorld.DiscardAllowed)
		{
			return false;
		}

		if (VisWorld.TurnPlayerID != ID)
		{
			return false;
		}

		if (NumberDiscardsThisTurn > 0)
		{
			return false;
		}

		return true;
	}

	public bool IsAlly(int playerID)
	{
		FSimPlayer simPlayer = SimPlayer;
		if (simPlayer == null)
		{
			return false;
		}

		return simPlayer.IsAlly(playerID);
	}

	public bool IsEnemy(int playerID)
	{
		FSimPlayer simPlayer = SimPlayer;
		if (simPlayer == null)
		{
			return false;
		}

		return simPlayer.IsEnemy(playerID);
	}

	public void UpdateCrystals()
	{
		foreach (FVisUnit visUnit in mVisUnits)
		{
			// Only units tagged Crystal are rebuilt by the vis world.
			if (visUnit.IsTag("Crystal"))
			{
				VisWorld.ReinitializeUnit(visUnit);
			}
		}
	}

	public void AddVisUnit(FVisUnit visUnit)
	{
		// Contains keeps the list free of duplicates at the cost of a linear scan per add.
		if (!mVisUnits.Contains(visUnit))
		{
			mVisUnits.Add(visUnit);
		}
	}

	public void RemoveVisUnit(FVisUnit visUnit)
	{
		mVisUnits.Remove(visUnit);
	}

	public void Update(float deltaTime)
	{
	}

	/// <summary>
	/// SetWaitTime replaces the total, while AddWaitTime and AddTurnTime accumulate into the values
	/// written to the game record.
	/// </summary>
	public void SetWaitTime(Fix64 time)
	{
		WaitTime = time;
	}

	public void AddWaitTime(Fix64 time)
	{
		WaitTime += time;
	}

	public void AddTurnTime(Fix64 time)
	{
		TurnTime += time;
	}

	/// <summary>
	/// Resolves the suffix through three maps: the unit name gives the summon card (unit Knight
	/// looks up SummonKnight), the deck's VanityOptions maps that card's DBID to a chosen option
	/// ID, and the meta vanity card maps the option ID to its Suffix. Any missing link yields an
	/// empty string.
	/// </summary>
	public string GetUnitVanitySuffix(FSimProtoUnit protoUnit)
	{
		if (SimPlayer == null)
		{
			return string.Empty;
		}

		if (SimPlayer.Piles == null)
		{
			return string.Empty;
		}
		
		FSimDeck deck = SimPlayer.Piles.Deck;
		if (deck == null)
		{
			return string.Empty;
		}

		if (deck.VanityOptions != null && deck.VanityOptions.Count > 0)
		{
			int protoCardID = -1;
			FSimProtoCard protoCard = null;
			if (protoUnit != null)
			{
				protoCard = FSimProtoCardManager.GetProtoCard("Summon" + protoUnit.Name);
				if (protoCard != null)
				{
					protoCardID = protoCard.DBID;
				}
			}
			
			// Stays -1 when the unit has no summon card, so the lookups below are skipped.
			int vanityOptionID = -1;
			if(protoCardID >= 0)
			{
				if (deck.VanityOptions.ContainsKey(protoCardID) && protoCard != null)
				{
					vanityOptionID  = deck.VanityOptions[protoCardID];
					
					if (FMeta.MetaCardManager.VanityCards.ContainsKey(protoCardID))
					{
						FProtoVanityCard metaCard = FMeta.MetaCardManager.VanityCards[protoCardID];
						if (metaCard != null)
						{
							if (metaCard.VanityOptions != null && metaCard.VanityOptions.ContainsKey(vanityOptionID))
							{
								FProtoVanityCardOption protoVanityCardOption = metaCard.VanityOptions[vanityOptionID];
								if (protoVanityCardOption != null)
								{
									return protoVanityCardOption.Suffix;
								}
							}
						}
					}
				}
			}
		 }
		
		return string.Empty;
	}

	
}
