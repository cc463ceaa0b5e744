using System;
using System.Collections.Generic;

namespace TangoSim
{
    /// <summary>
    /// Toggle whether a unit is in stats mode
    /// </summary>
    public class FVisCommandSwitchStats : FVisCommand
    {
        /// <summary>
        /// Identifies the command type so a reader can pick which subclass to construct before
        /// calling NetRead.
        /// </summary>
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SwitchStats; }
        }

        /// <summary>
        /// Unit being toggled
        /// </summary>
        public int UnitID = -1;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSwitchStats()
        {
        }

        /// <summary>
        /// Set up a stats mode toggle.
        /// </summary>
        /// <param name="unit">unit being toggled</param>
        public FVisCommandSwitchStats(FSimUnit unit)
        {
            UnitID = unit.ID;
        }

        /// <summary>
        /// NetWrite and NetRead must list the same fields in the same order and with the same
        /// types, because the stream carries no field names.
        /// </summary>
        public override void NetWrite(FBinWriter writer)
        {
            // The base fields go first, so every subclass calls base.NetWrite before writing its
            // own fields, and base.NetRead before reading them.
            base.NetWrite(writer);

            writer.Write(this.UnitID);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.UnitID = reader.ReadInt();
        }
    }

    /// <summary>
    /// Tell a unit to float something above his head.
    /// </summary>
    public class FVisCommandFlyoff : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.Flyoff; }
        }

        /// <summary>
        /// Unit to flyoff from.
        /// </summary>
        public int UnitID = -1;

        /// <summary>
        /// Type of flyoff.  Mostly used for icons.
        /// </summary>
        public enum FlyoffTypes
        {
            None,
            Dodge,
            Points,
            Critical,
            Smash
        }
        /// <summary>
        /// Crosses the wire as an int, so appending new members is harmless, but reordering or
        /// inserting members changes the meaning of values already sent.
        /// </summary>
        public FlyoffTypes FlyoffType;

        /// <summary>
        /// How many points is this flyoff?  Only displayed if Type == Points.
        /// </summary>
        public int Points;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandFlyoff()
        {
        }

        /// <summary>
        /// Set up a fly-off and int display message.
        /// </summary>
        /// <param name="unit">unit to flyoff from</param>
        /// <param name="flyoffType">type of flyoff - this one is only really used for icons, so no need to worry about inventing new ones for new purposes.  DONT USE SCRIPT!</param>
        /// <param name="points">If type is Points, how many points is it?</param>
        public FVisCommandFlyoff(FSimUnit unit, FlyoffTypes flyoffType, int points = 0)
        {
            UnitID = unit.ID;
            FlyoffType = flyoffType;
            Points = points;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.UnitID);
            // The enum is cast to int here and cast back in NetRead; an int that matches no member
            // still casts without error.
            writer.Write((int)this.FlyoffType);
            writer.Write(this.Points);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.UnitID = reader.ReadInt();
            // A value with no named member survives the cast unchanged, so the display has to cope
            // with unknown flyoff types.
            this.FlyoffType = (FlyoffTypes)reader.ReadInt();
            this.Points = reader.ReadInt();
        }
    }

    /// <summary>
    /// Specify that a unit should die in the visual pass.  Visual will know he's died, and will fire off stuff accordingly.
    /// </summary>
    public class FVisCommandKillUnit : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.KillUnit; }
        }

        /// <summary>
        /// Unit to die.
        /// </summary>
        public int UnitID = -1;

        /// <summary>
        /// Did the unit die a KO, or a killed death?
        /// </summary>
        public bool UnitIsKO;

        /// <summary>
        /// Is this an execute?
        /// </summary>
        public bool IsExecute;

        /// <summary>
        /// What animation to play for the death?
        /// </summary>
        public string AnimationName = "Death";

        /// <summary>
        /// Do we want to automatically flyoff based on the kind of death this is?  Set to false if death is really caused by anything else (like, in a tower hack, we will send the kil unit to target the tower instead of another unit).
        /// </summary>
        public bool DeathAutoFlyoff = true;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandKillUnit()
        {
        }

        /// <summary>
        /// Set up a unit death.
        /// </summary>
        /// <param name="unit">Unit to die.</param>
        /// <param name="isExecute">If true, then this is an execute (Lothar)</param>
        /// <param name="animationName">Animation to play for the death.</param>
        public FVisCommandKillUnit(FSimUnit unit, bool isExecute, string animationName)
        {
            UnitID = unit.ID;
            // The KO flag is copied from the unit as it is when the command is built, so later
            // changes to the unit do not reach this command.
            UnitIsKO = unit.IsKO;
            IsExecute = isExecute;
            AnimationName = animationName;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            // The write order is ID, KO, animation, auto-flyoff, execute, which does not follow
            // the order the fields are declared in; NetRead must keep this exact order.
            writer.Write(this.UnitID);
            writer.Write(this.UnitIsKO);
            writer.Write(this.AnimationName);
            writer.Write(this.DeathAutoFlyoff);
            writer.Write(this.IsExecute);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.UnitID = reader.ReadInt();
            this.UnitIsKO = reader.ReadBool();
            // The animation name sits between two bools, so a change in how strings are encoded
            // shifts both flags that follow it.
            this.AnimationName = reader.ReadString();
            this.DeathAutoFlyoff = reader.ReadBool();
            this.IsExecute = reader.ReadBool();
        }
    }

    /// <summary>
    /// Specify that a unit should be KOd in the visual pass.  Visual will know he's died, and will fire off stuff accordingly.
    /// </summary>
    public class FVisCommandKOUnit : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.KOUnit; }
        }

        /// <summary>
        /// Unit to KO.
        /// </summary>
        public int UnitID = -1;

        /// <summary>
        /// Do we want to automatically flyoff based on the kind of death this is?  Set to false if death is really caused by anything else (like, in a tower hack, we will send the kil unit to target the tower instead of another unit).
        /// </summary>
        public bool DeathAutoFlyoff = true;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandKOUnit()
        {
        }

        /// <summary>
        /// Set up a unit death.
        /// </summary>
        /// <param name="unit">Unit to KO.</param>
        public FVisCommandKOUnit(FSimUnit unit)
        {
            UnitID = unit.ID;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.UnitID);
            // DeathAutoFlyoff has no constructor parameter; it only goes out as false if the
            // caller clears it before the command is written.
            writer.Write(this.DeathAutoFlyoff);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.UnitID = reader.ReadInt();
            this.DeathAutoFlyoff = reader.ReadBool();
        }
    }

    /// <summary>
    /// Specify that a unit should be unsummoned in the visual pass.
    /// </summary>
    public class FVisCommandUnsummonUnit : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.UnsummonUnit; }
        }

        /// <summary>
        /// Unit to unsummon.
        /// </summary>
        public int UnitID = -1;
        
        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandUnsummonUnit()
        {
        }

        /// <summary>
        /// Set up a unit unsummon.
        /// </summary>
        /// <param name="unit">Unit to unsummon.</param>
        public FVisCommandUnsummonUnit(FSimUnit unit)
        {
            UnitID = unit.ID;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.UnitID);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.UnitID = reader.ReadInt();
        }
    }

    /// <summary>
    /// Tell the visual pass that the sim changed a value so that the UI can do something
    /// Changed to tell vis to change the value itself.
    /// </summary>
    public class FVisCommandSimInt : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SimInt; }
        }

        /// <summary>
        /// ID of the thing whose stat is referenced. Only supports units and players for now.
        /// </summary>
        public FSimID Target = FSimID.Invalid;

        /// <summary>
        /// What value is being modified?  (this is a c# property name)
        /// </summary>
        public string PropertyName = "";

        /// <summary>
        /// This is the textualization of the delta, showing whether to add or subtract, and numerically what it was.  
        /// </summary>
        public int Amount;
        
        /// <summary>
        /// The value that this int had at the start of the delta.
        /// </summary>
        public int StartValue;

        /// <summary>
        /// How much did this int change by?
        /// </summary>
        public int Delta;

        /// <summary>
        /// What fx (if any) to apply to this int display on the player HUD?
        /// </summary>
        public string ApplyFX = "";
        
        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSimInt()
        {
        }

        /// <summary>
        /// Command a player or unit to change a stat
        /// </summary>
        /// <param name="target">Player or unit whose stat changes.</param>
        /// <param name="propertyName">name of the c# property being changed.  This is what is used to identify and refer to the change.</param>
        /// <param name="amount">the textual amount to show for the damage.  Sign is shown to indicate direction, but isn't indicative of the number itself.  Eg, -10 will add the value 10.</param>
        /// <param name="startValue">the starting value for this property when the thing started its inflation/deflation.  StartValue doesn't imply what that int value is at the start of any change - the change could have triggered any number of times and still have the same start value</param>
        /// <param name="delta">How much did the int change by this time?</param>
        public FVisCommandSimInt(FSimID target, string propertyName, int amount, int startValue, int delta)
        {
            Target = target;
            PropertyName = propertyName;
            Amount = amount;
            StartValue = startValue;
            Delta = delta;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            // Target is written as two ints, type then ID, instead of as one binary object as
            // SyncHand does; the two formats cannot be swapped for each other.
            writer.Write((int)Target.IDType);
            writer.Write(Target.ID);
            writer.Write(PropertyName);
            writer.Write(Amount);
            writer.Write(StartValue);
            writer.Write(Delta);
            writer.Write(ApplyFX);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            // This writes into the existing Target field. If FSimID is a struct, that means the
            // copy held by this command.
            Target.IDType = (FSimID.IDTypes)reader.ReadInt();
            Target.ID = reader.ReadInt();
            PropertyName = reader.ReadString();
            Amount = reader.ReadInt();
            StartValue = reader.ReadInt();
            Delta = reader.ReadInt();
            ApplyFX = reader.ReadString();
        }

        /// <summary>
        /// Adds the property name and amount to the log text, so separate SimInt commands can be
        /// told apart.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " " + PropertyName + " " + this.Amount;
        }
    }

    /// <summary>
    /// Command the visual pass to update the player hand (i.e. don't let it try to "predict" actions that the sim will already have done at the frame of the vis update)
    /// </summary>
    public class FVisCommandSyncHand : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SyncHand; }
        }

        /// <summary>
        /// ID of the thing that we want to sync hand for.  Only supports units and players for now.
        /// </summary>
        public FSimID Target = FSimID.Invalid;

        /// <summary>
        /// Has no constructor parameter; a full reset is only sent if the caller sets this before
        /// NetWrite.
        /// </summary>
        public bool FullReset = false;
        
        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSyncHand()
        {
        }

        /// <summary>
        /// Command a player or unit to sync its hand
        /// </summary>
        /// <param name="target">UI thing to refresh</param>
        public FVisCommandSyncHand(FSimID target)
        {
            Target = target;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            // The false flag must match the flag passed to ReadBinaryObject in NetRead, or the
            // reader will misparse everything after Target.
            writer.Write(Target, false);
            writer.Write(FullReset);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            // Reads Target with the same false flag used in NetWrite.
            Target = reader.ReadBinaryObject<FSimID>(false);
            FullReset = reader.ReadBool();
        }
    }

    /// <summary>
    /// Command the visual pass to add a card temporarily (i.e. don't let it try to "predict" actions that the sim will already have done at the frame of the vis update)
    /// </summary>
    public class FVisCommandAddCardToHand : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.AddCardToHand; }
        }

        /// <summary>
        /// ID of the thing that we want to sync hand for.  Only supports units and players for now.
        /// </summary>
        public FSimID Target = FSimID.Invalid;

        /// <summary>
        /// The card to add to the hand
        /// </summary>
        public int CardID = -1;

        /// <summary>
        /// The unit to add that card from.  -1 for the player
        /// </summary>
        public int UnitID = -1;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandAddCardToHand()
        {
        }

        /// <summary>
        /// Command a player or unit to add a card to its visual hand
        /// </summary>
        /// <param name="target">UI thing to refresh</param>
        /// <param name="cardID">The Id of the card we want to add to the visual hand</param>
        /// <param name="unitID">Sometimes a unit generates a card into his hand - this is the ID of that unit (for visual queues for the pilling of that card)</param>
        public FVisCommandAddCardToHand(FSimID target, int cardID, int unitID)
        {
            Target = target;
            CardID = cardID;
            UnitID = unitID;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            // Same encoding as SyncHand's Target; the flag must stay false on both sides.
            writer.Write(Target, false);
            writer.Write(CardID);
            writer.Write(UnitID);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            Target = reader.ReadBinaryObject<FSimID>(false);
            CardID = reader.ReadInt();
            UnitID = reader.ReadInt();
        }
    }

    /// <summary>
    /// Command the visual pass to jigger a position, no lerp, no ramps, no pathing
    /// </summary>
    public class FVisCommandSetPosition : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SetPosition; }
        }

        /// <summary>
        /// ID of the unit that we wnat to jigger
        /// </summary>
        public int UnitID = -1;

        /// <summary>
        /// The destination position for the unit
        /// </summary>
        public FPoint2 Position = FPoint2.invalid;
        
        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSetPosition()
        {
        }

        /// <summary>
        /// Command a unit to jump to a position
        /// </summary>
        /// <param name="unit">unit to direct push over</param>
        /// <param name="position">The destination of the command</param>
        public FVisCommandSetPosition(FSimUnit unit, FPoint2 position)
        {
            UnitID = unit.ID;
            Position = position;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.UnitID);
            // A position left at FPoint2.invalid is written as it is, so the receiver must handle
            // the invalid value.
            writer.Write(this.Position);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            Position = reader.ReadFPoint2();
        }
    }

    /// <summary>
    /// Set the unit's action points value.
    /// </summary>
    public class FVisCommandSetActionPoints : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SetActionPoints; }
        }

        public int UnitID = -1;
        public int ActionPoints = 0;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSetActionPoints()
        {
        }

        /// <summary>
        /// Takes the action points value from the caller rather than reading it from the unit.
        /// </summary>
        public FVisCommandSetActionPoints(FSimUnit unit, int actionPoints)
        {
            UnitID = unit.ID;
            ActionPoints = actionPoints;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);
            
            writer.Write(UnitID);
            writer.Write(ActionPoints);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            ActionPoints = reader.ReadInt();
        }
    }

    /// <summary>
    /// Set set the armor value for the unit_
    /// </summary>
    public class FVisCommandSetArmor : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SetArmor; }
        }

        public int UnitID = -1;
        public int Armor = 0;
        public int Delta = 0;
        public int Initial = 0;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSetArmor()
        {
        }

        /// <summary>
        /// Armor, delta and initial are all supplied by the caller; the code here does not check
        /// how they relate to each other.
        /// </summary>
        public FVisCommandSetArmor(FSimUnit unit, int armor, int delta, int initial)
        {
            this.UnitID = unit.ID;
            this.Armor = armor;
            this.Delta = delta;
            this.Initial = initial;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.UnitID);
            writer.Write(this.Armor);
            writer.Write(this.Delta);
            writer.Write(this.Initial);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.UnitID = reader.ReadInt();
            this.Armor = reader.ReadInt();
            this.Delta = reader.ReadInt();
            this.Initial = reader.ReadInt();
        }
    }

    /// <summary>
    /// Set set the Stun status of the unit
    /// </summary>
    public class FVisCommandSetStun : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SetStun; }
        }

        public int UnitID = -1;
        public int StunTurns = 0;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSetStun()
        {
        }

        public FVisCommandSetStun(FSimUnit unit, int stunTurns)
        {
            UnitID = unit.ID;
            StunTurns = stunTurns;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(StunTurns);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            StunTurns = reader.ReadInt();
        }
    }

    /// <summary>
    /// Set set the Root status of the unit
    /// </summary>
    public class FVisCommandSetRoot : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SetRoot; }
        }

        public int UnitID = -1;
        public int RootTurns = 0;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSetRoot()
        {
        }

        public FVisCommandSetRoot(FSimUnit unit, int rootTurns)
        {
            UnitID = unit.ID;
            RootTurns = rootTurns;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(RootTurns);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            RootTurns = reader.ReadInt();
        }
    }

    /// <summary>
    /// Set set the Poison status of the unit
    /// </summary>
    public class FVisCommandSetPoison : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SetPoison; }
        }

        public int UnitID = -1;
        public int PoisonAmount = 0;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSetPoison()
        {
        }

        /// <summary>
        /// Set set the PoisonAmount status of the unit
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="poisonAmount"></param>
        public FVisCommandSetPoison(FSimUnit unit, int poisonAmount)
        {
            UnitID = unit.ID;
            PoisonAmount = poisonAmount;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(PoisonAmount);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            PoisonAmount = reader.ReadInt();
        }
    }

    /// <summary>
    /// Set set the Shield status of the unit
    /// </summary>
    public class FVisCommandSetShield : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SetShield; }
        }

        public int UnitID = -1;
        public int ShieldAmount = 0;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSetShield()
        {
        }

        public FVisCommandSetShield(FSimUnit unit, int shieldAmount)
        {
            UnitID = unit.ID;
            ShieldAmount = shieldAmount;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(ShieldAmount);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            ShieldAmount = reader.ReadInt();
        }
    }

    /// <summary>
    /// Set set the HasAuraCount status of the unit
    /// </summary>
    public class FVisCommandSetHasAura : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SetHasAura; }
        }

        public int UnitID = -1;
        public int HasAuraCount = 0;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSetHasAura()
        {
        }

        public FVisCommandSetHasAura(FSimUnit unit, int hasAuraCount)
        {
            UnitID = unit.ID;
            HasAuraCount = hasAuraCount;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(HasAuraCount);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            HasAuraCount = reader.ReadInt();
        }
    }

    /// <summary>
    /// Set set the GivesAuraCount status of the unit
    /// </summary>
    public class FVisCommandSetGivesAura : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SetGivesAura; }
        }

        public int UnitID = -1;
        public int GivesAuraCount = 0;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandSetGivesAura()
        {
        }

        public FVisCommandSetGivesAura(FSimUnit unit, int givesAuraCount)
        {
            UnitID = unit.ID;
            GivesAuraCount = givesAuraCount;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);
            writer.Write(GivesAuraCount);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();
            GivesAuraCount = reader.ReadInt();
        }
    }

    /// <summary>
    /// In the vis pass, create a little blip of attached particle or fx action
    /// </summary>
    public class FVisCommandVisEffect : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.VisEffect; }
        }

        /// <summary>
        /// Owner of this effect for various visual purposes.  Maybe color stuff for his side.  idk.
        /// </summary>
        public int PlayerID = -1;

        /// <summary>
        /// unit to attach the vis effect to.  Doesn't have to already exist.
        /// </summary>
        public int UnitID = -1;
        
        /// <summary>
        /// What to show with this particle type... so the number of the damage or healing, or the new delta count of attack or armor whatever.  its not in the command as an id or something coz the stupid effect lib is decoupled from our api
        /// </summary>
        public string VisData = string.Empty;

        /// <summary>
        /// Damage / Healing being incurred by this vis effect.  Used for some custom callouts like having a varying time based on damage amount and using the {SIMDAMAGE} token.  Currently -1 unless it was a heal effect (gonna display as negative damage)
        /// </summary>
        public int Damage = -1;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandVisEffect()
        {
        }

        /// <summary>
        /// Apply a small VFX to a unit or piece of data on the Player Hud
        /// </summary>
        /// <param name="player">The player his crystal.</param>
        /// <param name="unit">The player's unit that gonna get the effect.</param>
        /// <param name="visData">Optional data to give to the visual system.  
        /// If there was a unit in the command, this will execute as a vfx on his head.
        /// If not, it will execute as an effect on the player hud... child of a couple different possible pieces of hud to be added later.  Units need hp, pile, and mana support to get payoff from this.</param>
        public FVisCommandVisEffect(FSimPlayer player, FSimUnit unit, string visData, int damage)
        {
            // A null player or unit leaves its ID at -1, and -1 is the value the receiver sees for
            // "no player" or "no unit".
            if (player != null)
                PlayerID = player.ID;

            if (unit != null)
                UnitID = unit.ID;

            // visData is stored as given; a null string is passed on to writer.Write unchanged.
            VisData = visData;
            Damage = damage;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.PlayerID);
            writer.Write(this.UnitID);
            writer.Write(this.VisData);
            writer.Write(this.Damage);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.PlayerID = reader.ReadInt();
            this.UnitID = reader.ReadInt();
            this.VisData = reader.ReadString();
            this.Damage = reader.ReadInt();
        }
    }

    /// <summary>
    /// Switches a visual trigger, named after an animation node, on or off. It does not refer to
    /// any unit or player.
    /// </summary>
    public class FVisCommandActivateVisTrigger : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.ActivateVisTrigger; }
        }
        
        /// <summary>
        /// The name of the node, in Animation.  We're using animation node names for our visual triggers
        /// </summary>
        public string VisTriggerName = "";

        /// <summary>
        /// Should this Vis Trigger by toggled to be on or off?
        /// </summary>
        public bool Activate = true;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandActivateVisTrigger()
        {
        }

        /// <summary>
        /// Set or unset the visual trigger
        /// </summary>
        /// <param name="visTriggerName">The name of the VisTrigger node in animation</param>
        /// <param name="activate">Activate, or unactivate?</param>
        public FVisCommandActivateVisTrigger(string visTriggerName, bool activate)
        {
            this.VisTriggerName = visTriggerName;
            this.Activate = activate;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.VisTriggerName);
            writer.Write(this.Activate);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.VisTriggerName = reader.ReadString();
            this.Activate = reader.ReadBool();
        }
    }

    /// <summary>
    /// Update the Crystal HP
    /// </summary>
    public class FVisCommandPlayerCrystalHitpoints : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.PlayerCrystalHitpoints; }
        }
        
        public int PlayerID = -1;
        public int Hitpoints = 0;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandPlayerCrystalHitpoints()
        {
        }

        public FVisCommandPlayerCrystalHitpoints(FSimPlayer player)
        {
            // With a null player, PlayerID stays -1 and Hitpoints stays 0, and the command is
            // still sent.
            if (player != null)
            {
                PlayerID = player.ID;
                Hitpoints = player.CrystalHitpoints;
            }
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.PlayerID);
            writer.Write(this.Hitpoints);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.PlayerID = reader.ReadInt();
            this.Hitpoints = reader.ReadInt();
        }
    }

    /// <summary>
    /// Set the player's Mana value.
    /// </summary>
    public class FVisCommandPlayerMana : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.PlayerMana; }
        }
        
        public int PlayerID = -1;
        public int Mana = 0;
        public int ManaCap = 0;

        /// <summary>
        /// The counter is static, so it is shared by every mana command created in this process,
        /// including ones built by the networking constructor.
        /// </summary>
        private static int GlobalCommandCounter = 0;
        public int CommandCounter;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandPlayerMana() 
        {
            // Even a command built only to receive NetRead takes a counter number; NetRead then
            // overwrites it with the sender's value.
            ++GlobalCommandCounter;
            this.CommandCounter = GlobalCommandCounter;
        }

        public FVisCommandPlayerMana(FSimPlayer player)
        {
            // Counters only increase within a process; the counter is not incremented in a
            // thread-safe way.
            ++GlobalCommandCounter;
            this.CommandCounter = GlobalCommandCounter;
            if (player != null)
            {
                PlayerID = player.ID;
                Mana = player.Mana;
                // ManaCap is read through .Value, so the player's ManaCap must be set whenever the
                // player is not null.
                ManaCap = player.ManaCap.Value;
            }
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.PlayerID);
            writer.Write(this.Mana);
            writer.Write(this.ManaCap);
            // The counter goes last, so NetRead reads it after the three mana ints.
            writer.Write(this.CommandCounter);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.PlayerID = reader.ReadInt();
            this.Mana = reader.ReadInt();
            this.ManaCap = reader.ReadInt();
            this.CommandCounter = reader.ReadInt();
        }
    }

    /// <summary>
    /// Set the player's Pop value.
    /// </summary>
    public class FVisCommandPlayerPop : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.PlayerPop; }
        }
        
        public int PlayerID = -1;
        public int PopCount = 0;
        public int PopCap = 0;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandPlayerPop()
        {
        }

        public FVisCommandPlayerPop(FSimPlayer player)
        {
            if (player != null)
            {
                PlayerID = player.ID;
                PopCount = player.PopCount;
                // PopCap is read through .Value, so it must be set for any player that is not
                // null.
                PopCap = player.PopCap.Value;
            }
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.PlayerID);
            writer.Write(this.PopCount);
            writer.Write(this.PopCap);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.PlayerID = reader.ReadInt();
            this.PopCount = reader.ReadInt();
            this.PopCap = reader.ReadInt();
        }
    }

    /// <summary>
    /// Sends all pile counts together in one command instead of as separate changes.
    /// </summary>
    public class FVisCommandPlayerPiles : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.PlayerPiles; }
        }

        /// <summary>
        /// The player his piles is gonna get updated
        /// </summary>
        public int PlayerID = -1;

        /// <summary>
        /// Cards in the draw pile.
        /// </summary>
        public int NumberCardsInDrawPile;

        /// <summary>
        /// Cards in the player's hand
        /// </summary>
        public int NumberCardsInHand;

        /// <summary>
        /// Cards in the player's discards
        /// </summary>
        public int NumberCardsInDiscards;

        /// <summary>
        /// How many cards can they have in their hand before they have to start pilling-off the drawpile
        /// </summary>
        public int HandLimit;

        /// <summary>
        /// How many cards have they played this game (draw count from deck)
        /// </summary>
        public int NumberCardsPlayed;
        /// <summary>
        /// How many powers have they played this game
        /// </summary>
        public int NumberPowersPlayed;

        /// <summary>
        /// Is this player mulliganed? (can they?)
        /// </summary>
        public bool Mulliganed;

        /// <summary>
        /// How much do they get burned this turn for drawing off the deck?
        /// </summary>
        public int CurrentDrawBurnDamage;

        /// <summary>
        /// How many cards have been discarded this turn? can be negative if our ignore cap / finite discard stuff is going on
        /// </summary>
        public int NumberDiscardsThisTurn;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandPlayerPiles()
        {
        }

        /// <summary>
        /// Create a command to push all the piles wholesale across to the vis
        /// </summary>
        /// <param name="player"></param>
        public FVisCommandPlayerPiles(FSimPlayer player)
        {
            // If either the player or its piles are null, every field keeps its default, with
            // PlayerID -1 and all counts 0.
            if (player != null && player.Piles != null)
            {
                this.PlayerID = player.ID;
                this.NumberCardsInDrawPile = player.Piles.DrawPile.Count;
                this.NumberCardsInHand = player.Piles.Hand.Count;
                this.NumberCardsInDiscards = player.Piles.Discards.Count;
                this.HandLimit = player.Piles.HandLimit;
                this.NumberCardsPlayed = player.Piles.NumberCardsPlayed;
                this.NumberPowersPlayed = player.Piles.NumberPowersPlayed;
                this.Mulliganed = player.Piles.Mulliganed;
                this.CurrentDrawBurnDamage = player.Piles.CurrentDrawBurnDamage;
                this.NumberDiscardsThisTurn = player.Piles.NumberDiscardsThisTurn;
            }
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.PlayerID);
            writer.Write(this.NumberCardsInDrawPile);
            writer.Write(this.NumberCardsInHand);
            writer.Write(this.NumberCardsInDiscards);
            writer.Write(this.HandLimit);
            writer.Write(this.NumberCardsPlayed);
            writer.Write(this.NumberPowersPlayed);
            // The one bool in this record sits between ints, so it must stay in the same position
            // on both sides.
            writer.Write(this.Mulliganed);
            writer.Write(this.CurrentDrawBurnDamage);
            writer.Write(this.NumberDiscardsThisTurn);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.PlayerID = reader.ReadInt();
            this.NumberCardsInDrawPile = reader.ReadInt();
            this.NumberCardsInHand = reader.ReadInt();
            this.NumberCardsInDiscards = reader.ReadInt();
            this.HandLimit = reader.ReadInt();
            this.NumberCardsPlayed = reader.ReadInt();
            this.NumberPowersPlayed = reader.ReadInt();
            this.Mulliganed = reader.ReadBool();
            this.CurrentDrawBurnDamage = reader.ReadInt();
            this.NumberDiscardsThisTurn = reader.ReadInt();
        }
    }

    /// <summary>
    /// Show the damage a player takes from drawing off an empty draw pile
    /// </summary>
    public class FVisCommandPlayerTakeDrawBurnDamage : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.PlayerTakeDrawBurnDamage; }
        }

        /// <summary>
        /// The player taking the burn damage
        /// </summary>
        public int PlayerID = -1;

        /// <summary>
        /// The amount of damage the player took from burn
        /// </summary>
        public int Damage = -1;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandPlayerTakeDrawBurnDamage()
        {
        }

        /// <summary>
        /// Set up a draw burn damage display
        /// </summary>
        /// <param name="player">The player taking the burn damage</param>
        /// <param name="amount">how much burn damage was taken</param>
        public FVisCommandPlayerTakeDrawBurnDamage(FSimPlayer player, int amount)
        {
            // Zero or negative damage leaves both fields at -1, so the receiver sees PlayerID -1
            // and Damage -1.
            if (player != null && amount > 0)
            {
                this.PlayerID = player.ID;
                this.Damage = amount;
            }
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.PlayerID);
            writer.Write(this.Damage);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.PlayerID = reader.ReadInt();
            this.Damage = reader.ReadInt();
        }
    }

    /// <summary>
    /// When a card was played, visually do some animations
    /// </summary>
    public class FVisCommandPlayedCard : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.PlayedCard; }
        }

        /// <summary>
        /// The player who played the card
        /// </summary>
        public int PlayerID = -1;

        /// <summary>
        /// The ID of the source of the played card.  May be a player or a Unit.  -1 for any player, -2 for all players (BC?)
        /// </summary>
        public FSimID SourceID { get; set; }

        /// <summary>
        /// The ID of the secondary source of the played card.  May be a player or a Unit.  -1 for any player, -2 for all players (BC?)
        /// </summary>
        public FSimID SecondarySourceID { get; set; }

        /// <summary>
        /// The card that was played
        /// </summary>
        public int CardID = -1;

        /// <summary>
        /// (for targeting visual effects that happen with timing more like the card play thing rather than the ping VFX)
        /// </summary>
        public List<FSimID> Targets = new List<FSimID>();

        /// <summary>
        /// Don't punish ICs for playing a power card - they are immune.  But we still wanna show the sequence
        /// </summary>
        public bool NoOp;

        /// <summary>
        /// Constructor for networking.
        /// </summary>
        public FVisCommandPlayedCard()
        {
        }

        /// <summary>
        /// Set up a played card display
        /// </summary>
        /// <param name="player">The player who played the card</param>
        /// <param name="cardID">The card that was played</param>
        public FVisCommandPlayedCard(FSimPlayer player, int cardID)
        {
            // The card ID is stored only when the player has piles; otherwise CardID stays -1 even
            // though the caller supplied a value.
            if (player != null && player.Piles != null)
            {
                this.PlayerID = player.ID;
                this.CardID = cardID;
            }
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            // Only PlayerID and CardID go over the wire. SourceID, SecondarySourceID, Targets and
            // NoOp keep their local values and are not sent.
            writer.Write(this.PlayerID);
            writer.Write(this.CardID);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.PlayerID = reader.ReadInt();
            this.CardID = reader.ReadInt();
        }
    }


    /// <summary>
    /// Signals the end of the game and carries the remaining turn time.
    /// </summary>
    public class FVisCommandGameEnd : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.GameEnd; }
        }

        //just here to copy it to the results screen for mp opponent feedback
        public Fix64 TurnTimeRemaining = Fix64.Zero;

        public FVisCommandGameEnd()
        {
        }

        public FVisCommandGameEnd(Fix64 turnTimeRemaining)
        {
            TurnTimeRemaining = turnTimeRemaining;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            // Fix64 is written and read with its own methods, so the time crosses the wire as a
            // fixed-point value, not as a float.
            writer.Write(this.TurnTimeRemaining);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.TurnTimeRemaining = reader.ReadFix64();
        }
    }

    /// <summary>
    /// play sequence fx on a unit
    /// (ability FY only)
    /// </summary>
    public class FVisCommandSequence : FVisCommand
    {
        /// <summary>
        /// Marks a value that has not been set.
        /// </summary>
        public const int cUndefined = -1;
        public override CommandTypes CommandType
        {
            get { return CommandTypes.Sequence; }
        }

        public string Name = string.Empty;
        public List<List<FSimID>> Inputs = new List<List<FSimID>>();
        public int SourcePlayerID = -1;
        /// <summary>
        /// A value of -1 means the effect is shown to every player.
        /// </summary>
        public int TargetPlayerOnly = -1; //Don't display this for other visual players (stops enemy casting effect from being shown)

        //Stuff required for sequence creation
        public GroupFlags mGroupFlags;
        public int mDefaultFlags;
        public FSimTargetData mTargetData;

        public FVisCommandSequence()
        {
        }

        /// <summary>
        /// Stores the caller's inputs list itself, not a copy, so later changes the caller makes to
        /// it are seen through this command.
        /// </summary>
        public FVisCommandSequence(string name, int sourcePlayerID, List<List<FSimID>> inputs)
        {
            this.Name = name;
            this.Inputs = inputs;
            this.SourcePlayerID = sourcePlayerID;
        }

        /// <summary>
        /// Passes the first three arguments to the shorter constructor and then narrows display to
        /// a single player.
        /// </summary>
        public FVisCommandSequence(string name, int sourcePlayerID, List<List<FSimID>> inputs, int playerIDFilter) : this(name, sourcePlayerID, inputs)
        {
            TargetPlayerOnly = playerIDFilter;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);
            // Only Name is sent; after NetRead, Inputs, SourcePlayerID, TargetPlayerOnly and the
            // sequence creation fields hold their defaults.
            writer.Write(Name);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.Name = reader.ReadString();
        }
    }

    /// <summary>
    /// Base for the kill cam in and out commands; it reports Invalid, so only the two subclasses
    /// carry a usable command type.
    /// </summary>
    public class FVisCommandKillCam : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.Invalid; }
        }

        /// <summary>
        /// Defuns needed this data to import properly from History - they don't Netread out of an FVisCommandKillCam
        /// </summary>
        public int AttackingUnitID = -1;
        public int DyingUnitID = -1;

        /// <summary>
        /// There is no parameterless constructor, so code that needs one cannot create this class
        /// or its subclasses before calling NetRead.
        /// </summary>
        public FVisCommandKillCam(int attackingUnitID, int dyingUnitID)
        {
            AttackingUnitID = attackingUnitID;
            DyingUnitID = dyingUnitID;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.AttackingUnitID);
            writer.Write(this.DyingUnitID);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);
        
            this.AttackingUnitID = reader.ReadInt();
            this.DyingUnitID = reader.ReadInt();
        }
    }

    /// <summary>
    /// Move the kill cam in on a kill
    /// </summary>
    public class FVisCommandKillCamIn : FVisCommandKillCam
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.KillCamIn; }
        }

        /// <summary>
        /// Only changes CommandType; the fields and wire format come from the base class.
        /// </summary>
        public FVisCommandKillCamIn(int attackingUnitID, int dyingUnitID)
            : base(attackingUnitID, dyingUnitID)
        {
        }
    }

    /// <summary>
    /// Move the kill cam back out after a kill
    /// </summary>
    public class FVisCommandKillCamOut : FVisCommandKillCam
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.KillCamOut; }
        }

        /// <summary>
        /// Uses the same format as KillCamIn; the two differ only in CommandType.
        /// </summary>
        public FVisCommandKillCamOut(int attackingUnitID, int dyingUnitID)
            : base(attackingUnitID, dyingUnitID)
        {
        }
    }

    /// <summary>
    /// Tells the display which columns a player added or removed. Message is not serialized.
    /// </summary>
    public class FVisCommandSummonColumn : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.SummonColumn; }
        }

        public string Message = string.Empty;
        public int PlayerID = -1;
        public List<int> Columns = new List<int>();
        public List<int> ChangedColumns = new List<int>();
        public bool Add = true;

        public FVisCommandSummonColumn()
        {
        }

        public FVisCommandSummonColumn(int playerID, List<int> columns, List<int> changedColumns, bool add)
        {
            PlayerID = playerID;

            // Copies the columns element by element, so later changes the caller makes to its
            // lists do not affect this command. A null list throws.
            for (int i = 0; i < columns.Count; ++i)
                this.Columns.Add(columns[i]);
            for (int i = 0; i < changedColumns.Count; ++i)
                this.ChangedColumns.Add(changedColumns[i]);

            this.Add = add;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.PlayerID);
            // Both lists are written as int lists, and NetRead reads them back with
            // ReadIntList(false), in the same order.
            writer.Write(this.Columns);
            writer.Write(this.ChangedColumns);
            writer.Write(this.Add);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.PlayerID = reader.ReadInt();
            this.Columns = reader.ReadIntList(false);
            this.ChangedColumns = reader.ReadIntList(false);
            this.Add = reader.ReadBool();
        }
    }

    public class FVisCommandManaPerTurn : FVisCommand
    {
        public override CommandTypes CommandType
        {
            get { return CommandTypes.ManaPerTurn; }
        }

        /// <summary>
        /// A value of -1 means no mana amount was set.
        /// </summary>
        public int Mana = -1; //we don't get the player on every read through, we only get it on start

        public FVisCommandManaPerTurn()
        {
        }

        /// <summary>
        /// Takes just the amount, with no player ID, so the receiver must already know which player
        /// it applies to.
        /// </summary>
        public FVisCommandManaPerTurn(int mana)
        {
            this.Mana = mana;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(this.Mana);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            this.Mana = reader.ReadInt();
        }
    }
}
