/*
 * Plain holder for one candidate AI action. The constructor resets the type to None, the actor and
 * target to invalid ids, the tile to invalid and the spell to an empty string, so any field not
 * set for a given action type is recognisable.
 */
using System;
using BXPCoreUtil;

namespace TangoSim
{
    //A possible action for an ai player. Created for evaluation then discarded or executed.
    public class FSimPotentialAIAction
    {
        public enum Types
        {
            None,
            Move,
            Spell
        }
        #region ---Public Properties---
        public Types Type { get; set; }
        public FSimID Actor { get; set; }
        public FSimID Target { get; set; }
        public FPoint2 Tile { get; set; }
        public string Spell { get; set; }
        #endregion

        #region ---Methods---
        public FSimPotentialAIAction()
        {
            Init();
        }

        protected void Init()
        {
            Type = Types.None;
            Actor = FSimID.Invalid;
            Target = FSimID.Invalid;
            Tile = FPoint2.invalid;
            Spell = "";
        }
        #endregion
    }
}
