/*
 * Binds an FSimEffect to its target data and an ID, and decides at each turn start and turn end
 * whether to apply the effect and whether to end it. OnStartTurn and OnEndTurn pass the effect's
 * apply and unapply types to IsApplyTypeMatch along with the phase and the current turn player. A
 * matching apply type calls Apply. A matching unapply type calls Unapply, which clears the
 * variable entries keyed by this ID, and the result is Complete. The base Apply does nothing,
 * while the unit, player and card subclasses each hold one target and forward Apply to the
 * matching FSimEffect method. Subclasses extend Init, SaveInternal and LoadInternal by calling the
 * base first, so base fields are always saved before the subclass target.
 */
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;
namespace TangoSim
{
    using System;
    using System.Xml.Serialization;
    using BXPCoreUtil;

    #region FSimEffect:ISaveRef

	[SaveVersion(0)]
	public class FSimEffectInstance : ISaveRef
	{
        public FSimEffectInstance()
        {
        }

        /// <summary>
        /// OnStartTurn and OnEndTurn return Active to keep the instance running and Complete once
        /// Unapply has run; None is not returned by the code here.
        /// </summary>
        [SaveEnum]
        public enum ResultTypes { None, Active, Complete };

        public int ID { get; protected set; }
        public FSimTargetData Parms { get; protected set; }
        public FSimEffect SimEffect { get; protected set; }
        /// <summary>
        /// Falls back to None when no effect is bound, such as after Init(), so this can be read at
        /// any point in the lifecycle; UnapplyType below follows the same rule.
        /// </summary>
        public FSimEffect.ApplyTypes ApplyType { get { if (SimEffect == null) return FSimEffect.ApplyTypes.None; return SimEffect.ApplyType; } }
        public FSimEffect.ApplyTypes UnapplyType { get { if (SimEffect == null) return FSimEffect.ApplyTypes.None; return SimEffect.UnapplyType; } }
        /// <summary>
        /// Set from outside this class; Unapply uses it to remove the entries this instance's ID
        /// added, and it is saved and loaded along with the other references.
        /// </summary>
        public IFSimVariable SimVariable { get; set; }

        /// <summary>
        /// Writes one line through log, prefixed with indention, and uses placeholder text for
        /// whichever of Parms and SimEffect is null.
        /// </summary>
        public void Dump(string indention, string indent, Action<string> log)
        {
            string parmsStr = "No Parms";
            if (Parms != null)
                parmsStr = "Parms=" + Parms.ToString();
            string seStr = "No SimEffect";
            if (SimEffect != null)
                seStr = SimEffect.ToString();

            log(indention + "SEI: ID=" + ID + ", " + parmsStr + ", " + seStr);
        }

        /// <summary>
        /// Returns "" and sets propertyName to "" when the effect or the parms are missing;
        /// otherwise the effect builds the text from these parms.
        /// </summary>
        public string GetDisplayString(out string propertyName)
        {
            propertyName = "";
            if (SimEffect == null || Parms == null)
                return "";
            return SimEffect.GetDisplayString(Parms, out propertyName);
        }

        /// <summary>
        /// Returns the instance to its unbound state: ID -1 and every reference null. Overrides
        /// call this first and then clear their own target.
        /// </summary>
        public virtual void Init()
        {
            ID = -1;
            Parms = null;
            SimEffect = null;
            SimVariable = null;
        }

        /// <summary>
        /// The Init() call is virtual, so a subclass target is cleared as well; set Unit, Player or
        /// Card only after this call or the value is lost.
        /// </summary>
        public virtual void Init(int id, FSimEffect effect, FSimTargetData parms)
        {
            Init();

            ID = id;
            SimEffect = effect;
            Parms = parms;
        }

        /// <summary>
        /// The base instance has no target to apply to, so it reports that nothing was applied;
        /// each subclass overrides this.
        /// </summary>
        public virtual bool Apply()
        {
            return false;
        }

        /// <summary>
        /// Removes the owner's entries keyed by this instance's ID; does nothing when no variable
        /// is attached.
        /// </summary>
        public virtual void Unapply(FSimWorld simWorld, FSimID ownerSimID)
        {
            if (SimVariable != null)
                SimVariable.RemoveEntriesForID(simWorld, ownerSimID, ID);
        }

        /// <summary>
        /// Decides whether an ApplyTypes value fires in the current phase for this player. Example:
        /// OtherTurnStart with start=true, playerID 1 and turnPlayerID 2 gives true; the same call
        /// with start=false gives false. None and any unlisted value give false.
        /// </summary>
        protected bool IsApplyTypeMatch(FSimEffect.ApplyTypes applyType, bool start, int playerID, int turnPlayerID)
        {
            switch (applyType)
            {
                case FSimEffect.ApplyTypes.TurnStart:
                    if (start && (playerID == turnPlayerID))
                        return true;
                    break;
                case FSimEffect.ApplyTypes.OtherTurnStart:
                    if (start && (playerID != turnPlayerID))
                        return true;
                    break;
                case FSimEffect.ApplyTypes.AnyTurnStart:
                    if (start)
                        return true;
                    break;
                case FSimEffect.ApplyTypes.TurnEnd:
                    if (!start && (playerID == turnPlayerID))
                        return true;
                    break;
                case FSimEffect.ApplyTypes.OtherTurnEnd:
                    if (!start && (playerID != turnPlayerID))
                        return true;
                    break;
                case FSimEffect.ApplyTypes.AnyTurnEnd:
                    if (!start)
                        return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// With no effect the instance stays Active indefinitely. Apply runs before the unapply
        /// check and its return value is ignored, so when both types match the same phase the
        /// effect is applied once and completes in the same call.
        /// </summary>
        public virtual ResultTypes OnStartTurn(FSimWorld simWorld, FSimID ownerID, int playerID, int turnPlayerID)
        {
            if (SimEffect == null)
                return ResultTypes.Active;
            bool apply = IsApplyTypeMatch(SimEffect.ApplyType, true, playerID, turnPlayerID);
            bool unapply = IsApplyTypeMatch(SimEffect.UnapplyType, true, playerID, turnPlayerID);

            if (apply)
                Apply();
            if (unapply)
            {
                Unapply(simWorld, ownerID);
                return ResultTypes.Complete;
            }
            return ResultTypes.Active;
        }

        /// <summary>
        /// Mirror of OnStartTurn for the end of a turn: the same steps, with start=false passed to
        /// IsApplyTypeMatch.
        /// </summary>
        public virtual ResultTypes OnEndTurn(FSimWorld simWorld, FSimID ownerID, int playerID, int turnPlayerID)
        {
            if (SimEffect == null)
                return ResultTypes.Active;
            bool apply = IsApplyTypeMatch(SimEffect.ApplyType, false, playerID, turnPlayerID);
            bool unapply = IsApplyTypeMatch(SimEffect.UnapplyType, false, playerID, turnPlayerID);

            if (apply)
                Apply();
            if (unapply)
            {
                Unapply(simWorld, ownerID);
                return ResultTypes.Complete;
            }
            return ResultTypes.Active;
        }

        public virtual void Sync(FSimSync sync)
        {
            // Only the ID goes to the sync log; the references are not included.
            sync.Log("ID", ID);
        }

        /// <summary>
        /// Writes ID, Parms, SimEffect and SimVariable in that order, and LoadInternal reads them
        /// back in the same order; subclasses append their target after these fields.
        /// </summary>
        public virtual void SaveInternal(FSavegameWriter writer)
        {
            writer.Write(ID);
            FSaveRef.WriteRef(writer, Parms);
            FSaveRef.WriteRef(writer, SimEffect);
            FSaveRef.WriteRef(writer, SimVariable);
        }

        public virtual void LoadInternal(FSavegameReader reader)
        {
            ID = reader.ReadInt();
            Parms = FSaveRef.ReadRef<FSimTargetData>(reader);
            SimEffect = FSaveRef.ReadRef<FSimEffect>(reader);
            SimVariable = FSaveRef.ReadRefUnchecked<IFSimVariable>(reader);
        }
    }
    #endregion FSimEffect:ISaveRef

    #region FSimEffectInstanceUnit:FSimEffectInstance:ISaveRef

	/// <summary>
	/// Effect instance whose target is one unit.
	/// </summary>
	public class FSimEffectInstanceUnit : FSimEffectInstance
	{
        public FSimEffectInstanceUnit()
        {
        }

        protected FSimUnit mUnit;

        /// <summary>
        /// Must be assigned after Init, since Init clears mUnit.
        /// </summary>
        public FSimUnit Unit { get { return mUnit; } set { mUnit = value; } }

        public override void Init()
        {
            base.Init();
            mUnit = null;
        }

        /// <summary>
        /// Returns false with no effect bound; otherwise the unit, this instance and Parms are
        /// handed to ApplyUnit, and its result is returned.
        /// </summary>
        public override bool Apply()
        {
            if (SimEffect == null)
                return false;
            return SimEffect.ApplyUnit(mUnit, this, Parms);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            // The unit reference follows the base fields, matching the read order in LoadInternal.
            FSaveRef.WriteRef(writer, mUnit);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            mUnit = FSaveRef.ReadRef<FSimUnit>(reader);
        }
    }
    #endregion FSimEffectInstanceUnit:FSimEffectInstance:ISaveRef

    #region FSimEffectInstancePlayer:FSimEffectInstance:ISaveRef

	/// <summary>
	/// Effect instance whose target is one player; Player must be set after Init, and the reference
	/// is saved after the base fields.
	/// </summary>
	public class FSimEffectInstancePlayer : FSimEffectInstance
	{
        public FSimEffectInstancePlayer()
        {
        }

        protected FSimPlayer mPlayer;

        public FSimPlayer Player { get { return mPlayer; } set { mPlayer = value; } }

        public override void Init()
        {
            base.Init();
            mPlayer = null;
        }

        public override bool Apply()
        {
            if (SimEffect == null)
                return false;
            // Returns false with no effect bound; otherwise forwards the player, this instance and
            // Parms to ApplyPlayer.
            return SimEffect.ApplyPlayer(mPlayer, this, Parms);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            FSaveRef.WriteRef(writer, mPlayer);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            mPlayer = FSaveRef.ReadRef<FSimPlayer>(reader);
        }
    }
    #endregion FSimEffectInstancePlayer:FSimEffectInstance:ISaveRef

    #region FSimEffectInstanceCard:FSimEffectInstance:ISaveRef

	/// <summary>
	/// Effect instance whose target is one card; Card must be set after Init, and the reference is
	/// saved after the base fields.
	/// </summary>
	public class FSimEffectInstanceCard : FSimEffectInstance
	{
        public FSimEffectInstanceCard()
        {
        }

        protected FSimCard mCard;

        public FSimCard Card { get { return mCard; } set { mCard = value; } }

        public override void Init()
        {
            base.Init();
            mCard = null;
        }

        public override bool Apply()
        {
            if (SimEffect == null)
                return false;
            // Returns false with no effect bound; otherwise forwards the card, this instance and
            // Parms to ApplyCard.
            return SimEffect.ApplyCard(mCard, this, Parms);
        }

        public override void SaveInternal(FSavegameWriter writer)
        {
            base.SaveInternal(writer);
            FSaveRef.WriteRef(writer, mCard);
        }

        public override void LoadInternal(FSavegameReader reader)
        {
            base.LoadInternal(reader);
            mCard = FSaveRef.ReadRef<FSimCard>(reader);
        }
    }
    #endregion FSimEffectInstanceCard:FSimEffectInstance:ISaveRef
}
