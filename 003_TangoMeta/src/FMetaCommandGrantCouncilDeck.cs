/*
 * Predicted debug command that builds a fixed starter deck named "Council Starter" for faction
 * DBID 1 and fills it with a hard-coded list of 32 card entries. It checks, in order, that the
 * faction exists, that the player is below MaxPlayerDecks unless IgnoreDeckLimit is set, and that
 * the faction's feature lock, if it has one, is available. Each of these failures returns its own
 * validity code without changing the player. The cards are added and the player saved only when
 * AddDeck succeeds; otherwise DuplicateValue is returned.
 */
using System;
using TangoMeta;
using TangoSim;

public class FMetaCommandGrantCouncilDeck : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    #endregion

    #region Ctors
    public FMetaCommandGrantCouncilDeck()
    {
    }
    #endregion Ctors

    #region Virtual Function Overrides
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return (ExecutionStrategy.Predicted);
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager mm = GetMetaManager();
        FPlayerMeta player = mm.GetPlayerMeta();
        FTangoSession session = mm.GetSession();
        string DeckName = "Council Starter";
        Int32 FactionDBID = 1; //COUNCIL
        FSimDeck deck = new FSimDeck(DeckName, FactionDBID);

        FSimFaction faction = FSimFactionManager.GetFactionByDBID(FactionDBID);
        if (faction == null)
        {
            return (Result(FMetaCommandValidity.InvalidFaction, "Given factionID is invalid: " + FactionDBID));
        }

        //first validate that it is even OK to add another deck.   Number of decks must be below the max, and
        //the player must have access to some stuff.
        int DeckCount = 0;
        // A missing deck collection counts as zero decks here, so the limit check passes for a
        // player with none.
        if ((player.SimDecks != null) && (player.SimDecks.Decks != null))
        {
            DeckCount = player.SimDecks.Decks.Count;
        }
        bool IgnoreDeckLimit = player.IgnoreDeckLimit;
        // With MaxPlayerDecks of 5, a player holding 5 decks is refused and one holding 4 may add
        // a fifth. IgnoreDeckLimit skips this test entirely.
        if (!IgnoreDeckLimit && DeckCount >= TangoMeta.FMeta.GameVariables.MaxPlayerDecks)
        {
            return (Result(FMetaCommandValidity.InvalidDeck, "Player can not create any more decks"));
        }

        //was the listed faction unlocked either initially or by leveling up??
        PlayerFeatures FactionPF = PlayerFeatures.None;
        FEnum.TryParse(faction.PlayerFeatureLockName, out FactionPF);
        // Only a lock other than PlayerFeatures.None is enforced. The deck is refused when the
        // feature manager reports that feature unavailable.
        if (FactionPF != PlayerFeatures.None && (!(TangoMeta.FMeta.PlayerFeatureManager.GetFeatureAvailable(FactionPF))))
        {
            return (Result(FMetaCommandValidity.InvalidFaction, "Can't create a deck for invalid faction: " + faction.Name));
        }
        
        // A false return from AddDeck is taken to mean a deck with this name already exists, and
        // the method falls through to the DuplicateValue result.
        if (player.SimDecks.AddDeck(DeckName, FactionDBID, true))
        {
            // Each call adds one copy, so a name listed twice puts two copies in the deck. The
            // list has 32 calls in all.
            player.SimDecks.AddCardToDeck("SummonSaggitaria", DeckName);
            player.SimDecks.AddCardToDeck("SummonSaggitaria", DeckName);
            player.SimDecks.AddCardToDeck("SummonRat", DeckName);
            player.SimDecks.AddCardToDeck("SummonRat", DeckName);
            player.SimDecks.AddCardToDeck("SummonBowMaiden", DeckName);
            player.SimDecks.AddCardToDeck("SummonBowMaiden", DeckName);
            player.SimDecks.AddCardToDeck("SummonFootman", DeckName);
            player.SimDecks.AddCardToDeck("SummonFootman", DeckName);
            player.SimDecks.AddCardToDeck("SummonFootman", DeckName);
            player.SimDecks.AddCardToDeck("SummonWarSister", DeckName);
            player.SimDecks.AddCardToDeck("SummonWarSister", DeckName);
            player.SimDecks.AddCardToDeck("SummonWoeRaider", DeckName);
            player.SimDecks.AddCardToDeck("SummonWoeRaider", DeckName); 
            player.SimDecks.AddCardToDeck("SummonTongueBucket", DeckName);
            player.SimDecks.AddCardToDeck("SummonTongueBucket", DeckName);
            player.SimDecks.AddCardToDeck("SummonWolfPup", DeckName);
            player.SimDecks.AddCardToDeck("SummonWolfPup", DeckName);
            player.SimDecks.AddCardToDeck("SummonMagisterAlberic", DeckName);
            player.SimDecks.AddCardToDeck("EquipButterslayer", DeckName);
            player.SimDecks.AddCardToDeck("EquipButterslayer", DeckName);
            player.SimDecks.AddCardToDeck("EquipGladiusArc", DeckName);
            player.SimDecks.AddCardToDeck("EquipGladiusArc", DeckName);
            player.SimDecks.AddCardToDeck("SmellingSalts", DeckName);
            player.SimDecks.AddCardToDeck("ExtraMuscles", DeckName);
            player.SimDecks.AddCardToDeck("ExtraMuscles", DeckName);
            player.SimDecks.AddCardToDeck("NoPainNoGain", DeckName);
            player.SimDecks.AddCardToDeck("NoPainNoGain", DeckName);
            player.SimDecks.AddCardToDeck("SharpPoke", DeckName);
            player.SimDecks.AddCardToDeck("SharpPoke", DeckName);
            player.SimDecks.AddCardToDeck("Triage", DeckName);
            player.SimDecks.AddCardToDeck("HousePowerEquipArcaneHammer", DeckName);
            player.SimDecks.AddCardToDeck("HousePowerMedic", DeckName);

            // Saved only after every card has been added, so the stored deck holds the full list.
            player.Save(true);
            return (Success());
        }
        else
        {
            return (Result(FMetaCommandValidity.DuplicateValue, "Deck already exists: " + DeckName));
        }
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
    #endregion Virtual Function Overrides
}
