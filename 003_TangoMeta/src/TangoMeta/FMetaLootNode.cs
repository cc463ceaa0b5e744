/*
 * Defines the meta-game loot nodes that the loot table manager builds from loot XML. One node
 * yields a copy of a fixed change with a random quantity; the card and shard group nodes draw
 * random cards from a filtered pool. The group nodes share one EvaluateOnce. It starts from every
 * card of the configured rarity and narrows that set by player-level unlocks, base card, faction,
 * card and feature requirements, and reward-purchase cards. It then sorts the pool by DBID and
 * draws UniqueCount entries with the supplied FRandom. Subclasses supply only the base-name
 * attribute and the kind of change each picked card becomes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Xml;

using TangoSim;

using TangoMeta;

namespace TangoMeta
{
    /// <summary>
    /// Shared base for meta loot nodes; it only binds FLootNode to meta requirement data and
    /// changes and passes the manager through.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "These are created via reflection.")]
    public abstract class FMetaLootNode : FLootNode<FMetaRequirementData, FMetaChange>
    {
        protected FMetaLootNode(FMetaLootTableManager manager) : base(manager)
        {
        }
    }


    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "These are created via reflection.")]
    public class FMetaLootNodeString : FLootNodeResult<FMetaRequirementData, FMetaChange>
    {

        #region Methods

        public FMetaLootNodeString(FMetaLootTableManager manager)
            : base(manager)
        {
        }

        /// <summary>
        /// Requirements gate the node; when they pass, exactly one EvaluateOnce call runs, so this
        /// node adds at most one change per evaluation.
        /// </summary>
        public override void Evaluate(FMetaRequirementData context, List<FMetaChange> resultItems, FRandom random)
        {
            if (!CheckRequirements(context))
            {
                return;
            }

            EvaluateOnce(context, resultItems, random);
        }

        protected override void EvaluateOnce(FMetaRequirementData context, List<FMetaChange> resultItems, FRandom random)
        {

            // Copy the result, give it a random quantity and add it to the results
            if (Result == null)
                return;
            // The copy is what gets its Quantity overwritten and goes into the results, so Result
            // itself is not modified by evaluation.
            FMetaChange change = Result.DeepCopy();
            // The label string only identifies this roll to FRandom; the quantity comes from the
            // node's MinCount and MaxCount.
            change.Quantity = random.RangeInt(MinCount, MaxCount, "FLootNode.Evaluate string count");
            resultItems.Add(change);
        }

        #endregion
    }

    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "These are created via reflection.")]
    public abstract class FMetaLootNodeBaseCardGroup : FMetaLootNode
    {
        #region Members
        /// <summary>
        /// Filters read by LoadXml. An empty Faction skips faction filtering. A Rarity that
        /// GetCardRarity does not resolve leaves the pool null, so nothing is drawn.
        /// </summary>
        public string Rarity;
        public string Faction;
        public int UniqueCount;
        public bool IgnoreLevel;
        #endregion

        #region Methods

        public FMetaLootNodeBaseCardGroup(FMetaLootTableManager manager)
            : base(manager)
        {
        }

        public override bool LoadXml(XmlElement root)
        {
            base.LoadXml(root);
            Rarity = root.GetAttrib("Rarity", string.Empty);
            Faction = root.GetAttrib("Faction", string.Empty);
            // UniqueCount defaults to 1, so the node picks one card per evaluation unless the XML
            // asks for more.
            UniqueCount = root.GetAttrib("UniqueCount", 1);
            IgnoreLevel = root.GetAttrib("IgnoreLevel", false);
            return true;
        }

        protected override void EvaluateOnce(FMetaRequirementData context, List<FMetaChange> resultItems, FRandom random)
        {
            // Stays null when the rarity is unknown, which skips all filtering and drawing below.
            HashSet<FSimProtoCard> availableCards = null;

            FSimProtoCardRarity cardRarity = FSimProtoCardManager.GetCardRarity(Rarity);
            if (cardRarity != null)
            {
                int id = cardRarity.ID;
                availableCards = new HashSet<FSimProtoCard>(FSimProtoCardManager.GetProtoCardsByRarity(id));
            }

            // At this point, available cards is the list of all cards that match our rarity
            if (availableCards != null)
            {
                var count = availableCards.Count;

                // Filter by level-specific cards that haven't been unlocked yet
                int playerLevel = context.PlayerMeta.PlayerLevel;
                // Unless IgnoreLevel is set, the pool is cut to the cards that the player level's
                // proto reports as valid; a level with no proto leaves the pool unfiltered.
                if (!IgnoreLevel)
                {
                    FMetaProtoPlayerLevel protoPlayerLevel =
                        FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(playerLevel);
                    if (protoPlayerLevel != null)
                    {
                        HashSet<FSimProtoCard> unlockedCards =
                            FMetaProtoPlayerLevelManager.GetProtoPlayerLevel(playerLevel).GetValidCards();
                        int unlockedCount = unlockedCards.Count;
                        availableCards.IntersectWith(unlockedCards);
                    }
                }

                string baseCardName = GetBaseName();
                // Only logged; evaluation continues, and the later filters and the draw loop run
                // on the empty pool.
                if (availableCards.Count == 0)
                {
                    FCoreUtil.Log("{0} ended up with no cards to choose from. Rarity={1}, BaseCard={2}, PlayerLevel={3}", GetType().Name, Rarity, baseCardName, playerLevel);
                }

                // filter by BaseName if specified
                if (!string.IsNullOrEmpty(baseCardName))
                {
                    // A leading '!' inverts the filter: "!Foo" has the '!' removed and drops every
                    // card sharing Foo's base card, while "Foo" keeps only those cards. An unknown
                    // name leaves the pool unchanged in both cases.
                    if (baseCardName.StartsWith("!"))
                    {
                        string targetBaseCardName = baseCardName.Remove(0, 1);
                        FSimProtoCard exceptBaseCard = FSimProtoCardManager.GetProtoCard(targetBaseCardName);
                        if (exceptBaseCard != null)
                        {
                            var exceptCards = new HashSet<FSimProtoCard>(FSimProtoCardManager.GetProtoCardsByBaseCard(exceptBaseCard.ID));
                            availableCards.ExceptWith(exceptCards);
                        }
                    }
                    else
                    {
                        FSimProtoCard baseCard = FSimProtoCardManager.GetProtoCard(baseCardName);
                        if (baseCard != null)
                        {
                            var sameBaseCards = new HashSet<FSimProtoCard>(FSimProtoCardManager.GetProtoCardsByBaseCard(baseCard.ID));
                            availableCards.IntersectWith(sameBaseCards);
                        }
                    }
                }

                // filter by Faction if specified
                if (!string.IsNullOrEmpty(Faction))
                {
                    // Same '!' convention as the base card filter, but the faction string goes
                    // straight to GetProtoCardsByFaction with no existence check.
                    if (Faction.StartsWith("!"))
                    {
                        string targetFaction = Faction;
                        targetFaction = targetFaction.Remove(0, 1);
                        var except = new HashSet<FSimProtoCard>(FSimProtoCardManager.GetProtoCardsByFaction(targetFaction));
                        availableCards.ExceptWith(except);
                    }
                    else
                    {
                        var sameFaction = new HashSet<FSimProtoCard>(FSimProtoCardManager.GetProtoCardsByFaction(Faction));
                        availableCards.IntersectWith(sameFaction);
                    }
                }

                // filter out unavailable cards by still keeping unowned cards (that had their requirements satisfied)
                // and cards that reward purchase packs (filtering done via not FPlayerMeta.CardsOwned)
                availableCards.RemoveWhere(card => CardsNotOwned(card, context.PlayerMeta));

                // filter out rewards purchase cards that are already assigned to user(s)
                if (FMeta.MetaCardManager.RewardCards != null)
                {
                    // Every card referenced by a reward card entry is removed from the pool; null
                    // entries and DBIDs that resolve to no proto card are skipped.
                    foreach (var rewardCard in FMeta.MetaCardManager.RewardCards.Values)
                    {
                        if (rewardCard != null)
                        {
                            var protoCardTest = FSimProtoCardManager.GetProtoCardByDBID(rewardCard.ProtoCardDBID);
                            if (protoCardTest != null)
                            {
                                availableCards.Remove(protoCardTest);
                            }
                        }
                    }
                }

                // Now, just grab some random indices from available cards.
                List<FSimProtoCard> unrepeated = new List<FSimProtoCard>(availableCards);

                // Sort by DBID just to make sure it's deterministic
                unrepeated.Sort(delegate (FSimProtoCard a, FSimProtoCard b)
                {
                    // Sorting gives the list an order independent of HashSet iteration, so the
                    // same FRandom state yields the same picks.
                    return a.DBID - b.DBID;
                });
                
                bool removePicked = true;
                // When the pool has no more cards than UniqueCount, picks stay in the list and
                // repeats are possible; for example, 3 cards with UniqueCount 3 gives three
                // independent draws. With more cards, each pick is removed, so the results are
                // distinct.
                if (unrepeated.Count <= UniqueCount)
                {
                    removePicked = false;
                }

                for (int i = 0; i < UniqueCount; ++i)
                {
                    FSimProtoCard proto = random.GetRandomElement(unrepeated);
                    if (proto != null)
                    {
                        // Each pick becomes a quantity-1 change whose type the subclass decides; a
                        // null change from CreateChange is dropped.
                        FMetaChange change = CreateChange(proto.Name, 1);
                        if (change != null)
                        {
                            resultItems.Add(change);
                        }
                    }
                    if (removePicked)
                    {
                        unrepeated.Remove(proto);
                    }
                }
            }
        }

        /// <summary>
        /// Return true if the player lacks a card or a feature that the card requires
        /// </summary>
        private bool CardsNotOwned(FSimProtoCard card, FPlayerMeta meta)
        {
            // Without player card data, no card is filtered out.
            if (meta == null || meta.Cards == null)
            {
                return false;
            }

            //Check 'RequiresCardSeenForCardPack'
            if (card.RequiresCardSeenForCardPack != null && card.RequiresCardSeenForCardPack.Count > 0)
            {
                // Every card listed in RequiresCardSeenForCardPack must have a positive owned
                // count; the first one missing excludes the card.
                for (int i = 0; i < card.RequiresCardSeenForCardPack.Count; ++i)
                {
                    if (meta.CardsOwned(card.RequiresCardSeenForCardPack[i]) <= 0)
                    {
                        return true;
                    }
                }
            }

            // Check 'RequiresFeatureUnlocked'
            if (card.RequiresFeatureUnlocked != null && card.RequiresFeatureUnlocked.Count > 0)
            {
                for (int i = 0; i < card.RequiresFeatureUnlocked.Count; ++i)
                {
                    PlayerFeatures feature = PlayerFeatures.None;
                    // Feature names that fail to parse, or that parse to None, impose nothing; any
                    // parsed feature still locked excludes the card.
                    if (FEnum.TryParse<PlayerFeatures>(card.RequiresFeatureUnlocked[i], ref feature))
                    {
                        if (feature != PlayerFeatures.None && !meta.IsPlayerFeatureUnlocked(feature))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary> Return true if card was rewarded by purchase and player has not encountered it yet </summary>
        private bool CardsNotEncountered(FSimProtoCard card, IPlayerStats playerStats)
        {
            // Without requirements or stats the result is false; otherwise any required card
            // absent from CardsEncountered makes it true.
            if (card.RequiresCardSeenForCardPack == null || card.RequiresCardSeenForCardPack.Count <= 0 || playerStats == null)
            {
                return false;
            }

            for (int i = 0; i < card.RequiresCardSeenForCardPack.Count; ++i)
            {
                if (!playerStats.CardsEncountered.Contains(card.RequiresCardSeenForCardPack[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// CreateChange turns a picked card name into the reward change; GetBaseName supplies the
        /// base filter string that EvaluateOnce reads, including any '!' prefix.
        /// </summary>
        protected abstract FMetaChange CreateChange(string cardName, int quantity);
        protected abstract string GetBaseName();
        #endregion
    }

    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "These are created via reflection.")]
    public class FMetaLootNodeCardGroup : FMetaLootNodeBaseCardGroup
    {
        public string BaseCardName;

        public FMetaLootNodeCardGroup(FMetaLootTableManager manager)
            : base(manager)
        {
        }

        public override bool LoadXml(XmlElement root)
        {
            // Base attributes load first, and a false from the base stops before BaseCard is read.
            if (!base.LoadXml(root))
            {
                return false;
            }

            BaseCardName = root.GetAttrib("BaseCard", string.Empty);
            return true;
        }

        protected override FMetaChange CreateChange(string cardName, int quantity)
        {
            FMetaChangeCard change1;
            // The change comes back through the out parameter and is returned as is; EvaluateOnce
            // discards it if it is null.
            FMetaChangeCard.Create(MetaChangeVerb.Earn, cardName, quantity, out change1);
            return change1;
        }

        protected override string GetBaseName()
        {
            return this.BaseCardName;
        }
    }

    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "These are created via reflection.")]
    public class FMetaLootNodeShardGroup : FMetaLootNodeBaseCardGroup
    {
        public string BaseShardName;

        public FMetaLootNodeShardGroup(FMetaLootTableManager manager)
            : base(manager)
        {
        }

        public override bool LoadXml(XmlElement root)
        {
            base.LoadXml(root);
            // Shard groups take their base filter from the BaseShard attribute, with the same '!'
            // convention.
            BaseShardName = root.GetAttrib("BaseShard", string.Empty);
            return true;
        }

        protected override FMetaChange CreateChange(string cardName, int quantity)
        {
            return new FMetaChangeShard(MetaChangeVerb.Earn, cardName, quantity);
        }

        protected override string GetBaseName()
        {
            return this.BaseShardName;
        }
    }
}
