/*
 * Defines an effect that draws Count cards for a player, either from the draw pile or from the
 * discards, or at random among cards carrying given tags. It can then put a cost modifier on the
 * drawn card. Settings come from XML attributes through LoadXml, are copied by DeepCopyData, and
 * round-trip through SaveInternal and LoadInternal, whose field order must match. CanApply checks
 * pile sizes before the effect runs, and ApplyPlayer does the drawing and then queues a hand sync
 * for the visuals.
 */
using System.Collections.Generic;
using System.Xml;
using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// Save version 1 added CostValueString and Op, and LoadInternal reads them only when the
    /// stored version is above 0.
    /// </summary>
    [SaveVersion(1)]
    public class FSimEffectDrawCard : FSimEffect
    {
        #region Members

        public int Count { get; protected set; }

        public bool AlwaysApplicable { get; protected set; }

        public bool NotIfHandIsFull { get; protected set; }

        public bool FromDiscards { get; protected set; }

        /// <summary>
        /// Tags a card must carry for a tag-based draw. An empty list means the plain pile draw is
        /// used.
        /// </summary>
        public List<string> TargetTags
        {
            get { return mTargetTags; }
        }

        protected List<string> mTargetTags = new List<string>();

        /// <summary>
        /// Expression evaluated by GetValueAsInt to get the amount that Op applies to the drawn
        /// card's base cost.
        /// </summary>
        public string CostValueString { get; protected set; }

        public FSimEffect.Ops Op { get; protected set; }

        #endregion Members

        #region FSimEffect

        public override string ToString()
        {
            string tags = "";
            // Rejoins the tags with '.', the same separator LoadXml splits on, so [Spell, Fire]
            // prints as Spell.Fire.
            for(int i = 0; i < mTargetTags.Count; ++i)
            {
                if(string.IsNullOrEmpty(tags) == false)
                {
                    tags += ".";
                }
                tags += mTargetTags[i];
            }
            return "DrawCard: Count=" + Count + ", AlwaysApplicable=" + AlwaysApplicable + ", NotIfHandIsFull=" + NotIfHandIsFull + ", FromDiscards=" + FromDiscards + ", tags=" + tags + ", CostValue=" + CostValueString + ", Op=" + Op + ", " + base.ToString();
        }

        public override void Init()
        {
            base.Init();

            Count = 0;
            AlwaysApplicable = false;
            NotIfHandIsFull = false;
            FromDiscards = false;
            mTargetTags.Clear();
            CostValueString = "";
            Op = FSimEffect.Ops.None;
        }

        public override bool LoadXml(XmlElement root)
        {
            if(base.LoadXml(root) == false)
            {
                return false;
            }

            Count = root.GetAttrib("Count", Count);
            AlwaysApplicable = root.GetAttrib("AlwaysApplicable", AlwaysApplicable);
            NotIfHandIsFull = root.GetAttrib("NotIfHandIsFull", NotIfHandIsFull);
            FromDiscards = root.GetAttrib("FromDiscards", FromDiscards);
            string targetTags = root.GetAttrib("Tags", "");
            if(string.IsNullOrEmpty(targetTags) == false)
            {
                // A Tags value of "Spell.Fire" becomes two entries. Entries are appended, so the
                // list holds only these tags when Init has cleared it first.
                string[] tags = targetTags.Split('.');
                for (int i = 0; i < tags.Length; ++i)
                {
                    mTargetTags.Add(tags[i]);
                }
            }
            CostValueString = root.GetAttrib("CostValue", CostValueString);
            // A missing or unrecognised Op is not an error here. It leaves Op at None, which skips
            // the cost change in ApplyPlayer.
            string opStr = root.GetAttrib("Op");
            FSimEffect.Ops op = FSimEffect.Ops.None;
            if(FEnum.TryParse(opStr, out op) == false)
            {
                Op = FSimEffect.Ops.None;
            }
            else
            {
                Op = op;
            }

            return true;
        }

        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);

            FSimEffectDrawCard drawEffect = (FSimEffectDrawCard)effect;
            drawEffect.Count = Count;
            drawEffect.AlwaysApplicable = AlwaysApplicable;
            drawEffect.NotIfHandIsFull = NotIfHandIsFull;
            drawEffect.FromDiscards = FromDiscards;
            // Tags are appended to the target's list rather than replacing it, so the copy holds
            // only these tags when its list starts empty.
            for(int i = 0; i < mTargetTags.Count; ++i)
            {
                drawEffect.mTargetTags.Add(mTargetTags[i]);
            }
            drawEffect.CostValueString = CostValueString;
            drawEffect.Op = Op;
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);

            writer.Write(Count);
            writer.Write(AlwaysApplicable);
            writer.Write(NotIfHandIsFull);
            writer.Write(FromDiscards);
            // The write order here is the order LoadInternal reads back, so any new field must be
            // read at the same position there.
            writer.Write(TargetTags);
            writer.Write(CostValueString);
            writer.WriteEnum<FSimEffect.Ops>(Op);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);

            int version = reader.GetVersion(typeof(FSimEffectDrawCard));
            Count = reader.ReadInt();
            AlwaysApplicable = reader.ReadBool();
            NotIfHandIsFull = reader.ReadBool();
            FromDiscards = reader.ReadBool();
            mTargetTags = reader.ReadStringList(false);
            // Version 0 saves end after the tags, so when loading them CostValueString and Op keep
            // their current values.
            if(version > 0)
            {
                CostValueString = reader.ReadString();
                Op = reader.ReadEnum<FSimEffect.Ops>(FSimEffect.Ops.None);
            }
        }

        public override bool CanApply(FSimPlayer simPlayer, FSimTargetData parms)
        {
            // AlwaysApplicable skips every check below, including the null checks on the player.
            if(AlwaysApplicable)
            {
                return true;
            }

            if(simPlayer == null || simPlayer.Piles == null)
            {
                return false;
            }

            if(simPlayer.Piles.GetIsHandFull() && NotIfHandIsFull)
            {
                return false;
            }

            // The chosen pile needs at least Count cards. For example, Count 3 with 2 cards in the
            // draw pile returns false. Tag-based draws are checked against the same pile counts.
            if(FromDiscards)
            {
                if(simPlayer.Piles.Discards.Count < Count)
                {
                    return false;
                }
            }
            else
            {
                if (simPlayer.Piles.DrawPile.Count < Count)
                {
                    return false;
                }
            }

            return true;
        }

        public override bool ApplyPlayer(FSimPlayer player, FSimEffectInstance sei, FSimTargetData parms)
        {
            if(parms == null)
            {
                return false;
            }

            // The copy, with the drawing player added as a target, goes only to tag-based draws.
            // The parms object itself is left unchanged.
            FSimTargetData newTarget = parms.DeepCopy();
            if(player != null)
            {
                newTarget.AddTarget(player.SimID, player.SimWorld);
            }

            FSimCard drawnCard = null;
            if(FromDiscards)
            {
                // The secondary source reaches DrawDiscard only when it is a card. Otherwise
                // Invalid is passed.
                FSimID secondaryID = FSimID.Invalid;
                if(parms.SecondarySourceID.IDType == FSimID.IDTypes.Card)
                {
                    secondaryID = parms.SecondarySourceID; // Secondary source is a card, like when a card pops another card
                }

                for(int i = 0; i < Count; ++i)
                {
                    // With tags set, both branches draw the same way, so FromDiscards changes the
                    // source only when TargetTags is empty.
                    if(TargetTags.Count > 0)
                    {
                        player.Piles.DrawRandomCardWithTags(false, mTargetTags, newTarget, out drawnCard);
                    }
                    else
                    {
                        player.Piles.DrawDiscard(false, secondaryID, out drawnCard);
                    }
                }
            }
            else
            {
                for(int i = 0; i < Count; ++i)
                {
                    if(TargetTags.Count > 0)
                    {
                        player.Piles.DrawRandomCardWithTags(false, mTargetTags, newTarget, out drawnCard);
                    }
                    else
                    {
                        player.Piles.DrawNextCard(false, out drawnCard);
                    }
                }
            }

            // drawnCard is overwritten on every iteration, so only the card from the last draw
            // gets the cost modifier.
            if(drawnCard != null)
            {
                bool costValid = true;
                // The cost is evaluated against the original parms, not the copy with the player
                // added.
                int costValue = GetValueAsInt(player.SimWorld, parms, CostValueString, player.SimID, out costValid);
                if(costValid && Op != Ops.None)
                {
                    switch (Op)
                    {
                        case FSimEffect.Ops.Add:
                            {
                                drawnCard.BaseCost.AddAdd(player.SimWorld, player.SimID, costValue);
                            }
                            break;
                        case FSimEffect.Ops.Set:
                            {
                                drawnCard.BaseCost.AddSet(player.SimWorld, player.SimID, costValue);
                            }
                            break;
                        case FSimEffect.Ops.Multiply:
                            {
                                drawnCard.BaseCost.AddMultiply(player.SimWorld, player.SimID, costValue);
                            }
                            break;
                        case FSimEffect.Ops.Divide:
                            {
                                drawnCard.BaseCost.AddDivide(player.SimWorld, player.SimID, costValue);
                            }
                            break;
                    }
                }
            }

            // The hand sync is queued even when no card was drawn.
            FVisCommandSyncHand visCommand = new FVisCommandSyncHand(player.SimID);
            player.SimWorld.AddVisCommand(visCommand, false);

            return true;
        }

        /// <summary>
        /// Returning false marks this effect as one the AI cannot predict.
        /// </summary>
        public override bool AIPredictable()
        {
            return false;
        }

        #endregion FSimEffect
    }
}
