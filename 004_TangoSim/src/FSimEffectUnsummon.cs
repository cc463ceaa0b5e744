/*
 * Spell effect that removes a unit from play and, when a matching summon card exists, puts that
 * card into the owner's hand. The live version destroys the unit, queues the visual commands, then
 * looks up the card. The AI version only destroys the unit in the AI world.
 */
using System.Xml;

namespace TangoSim
{
    public class FSimEffectUnsummon : FSimEffect
    {
        public override string ToString()
        {
            return "Unsummon: " + base.ToString();
        }

        public override void Init()
        {
            base.Init();
        }

        public override bool LoadXml(XmlElement root)
        {
            if (!base.LoadXml(root))
                return false;


            return true;
        }

        #region Copy & Serialization
        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            
        }
        #endregion

        #region Application
        public override bool ApplyUnit(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            // A unit without a player is refused, because the card goes to unit.Player's hand
            // below.
            if (unit == null || unit.Player == null)
            {
                return false;
            }

            unit.SimWorld.DestroyUnit(unit, false, false, true, "Death", unit.SimID, WaitEvent, true);

            FVisCommandUnsummonUnit visCommand = new FVisCommandUnsummonUnit(unit);
            // With a WaitEvent set, the visual command is tied to the unit's SimID and that event.
            if (!string.IsNullOrEmpty(WaitEvent))
                visCommand.SetWaitData(unit.SimID, WaitEvent);
            unit.SimWorld.AddVisCommand(visCommand, false);

            // The card name is Summon followed by the prototype name, so a unit whose prototype is
            // named Golem looks for a card named SummonGolem. If there is no such card, none is
            // given.
            string unsummonName = "Summon" + unit.ProtoUnit.Name;
            FSimProtoCard unsummonCard = FSimProtoCardManager.GetProtoCard(unsummonName);
            if (unsummonName != null && unsummonCard != null)
            {
                FSimCard addedCard = unit.Player.Piles.AddCardToHand(unsummonCard.Name, false, false, CardSource.UnsummonEffect);

                FVisCommandAddCardToHand visCommand2 = new FVisCommandAddCardToHand(unit.Player.SimID, addedCard.ID, unit.ID);
                unit.SimWorld.AddVisCommand(visCommand2, false);
            }
            return true;
        }

        // AI Secondary
        public override bool AIApplyUnit(FSimAIUnit unit, FSimAIWorld world, FSimTargetData parms)
        {
            if (unit == null || unit.Player == null)
            {
                return false;
            }

            // No card is handed back in the AI world.
            world.DestroyUnit(unit, true);

            return true;
        }
        #endregion
    }
}
