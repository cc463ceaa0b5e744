/*
 * Applies an arithmetic modifier to one FSimInt-valued property of a target of type T, finding the
 * property by name through reflection. LoadXml or SetData parse the Op, store the property name
 * and value text, and resolve the property's public getter into GetMethodInfo. That getter must be
 * resolved before Apply or GetProperty runs. Apply reads the FSimInt through the getter, evaluates
 * ValueString, appends one entry and reports initial, final and delta values. Subclasses bind T to
 * cards, players or units and supply the AI paths.
 */
using System;
using System.Xml;
using System.Reflection;
using TangoSim;

namespace TangoSim
{
    // Does math to SimInt property.
    public class FSimEffectSimInt<T> : FSimEffect {
        /// <summary>
        /// Name of a public property on T whose value must be an FSimInt, since Apply casts the
        /// getter's result to it.
        /// </summary>
        public string PropertyName { get; protected set; }

        /// <summary>
        /// Cached getter for PropertyName, rebuilt by UpdateGetMethod rather than saved.
        /// </summary>
        public MethodInfo GetMethodInfo { get; protected set; }

        /// <summary>
        /// Unparsed value text, evaluated through GetValueAsInt on each use rather than parsed
        /// once.
        /// </summary>
        public override string ValueString { get; protected set; }

        public Ops Op { get; protected set; }

        /// <summary>
        /// Passed to each change command the modifier triggers; LoadXml keeps the current value
        /// when the attribute is absent.
        /// </summary>
        public string ApplyFX { get; protected set; }

        #region Utility

        public override string ToString() {
            return "SimInt: Property=" + PropertyName + ", Op=" + Op.ToString() + ", Value=" + ValueString + ", " + base.ToString();
        }

        /// <summary>
        /// Builds short operator text while evaluating the value without a world or owner.
        /// Examples: Add 3 gives "+3", Add -2 gives "-2", Multiply -2 gives "*(-2)", Divide 4 gives
        /// "/4" and Set 5 gives "=5". A value that fails to parse gives an empty string, while an
        /// op outside these four gives null.
        /// </summary>
        public override string GetDisplayString(FSimTargetData parms, out string propertyName)
        {
            propertyName = PropertyName;

            bool didParse;
            int value = GetValueAsInt(null, parms, ValueString, FSimID.Invalid, out didParse);
            if (!didParse)
            {
                return "";
            }

            string display = "";
            
            switch (Op) {
                case Ops.Add:
                    if (value < 0)
                    {
                        display += value.ToString();
                    }
                    else 
                    {
                        display += "+" + value.ToString();
                    }
                    break;
                case Ops.Multiply:
                    if (value < 0)
                    {
                        display += "*(" + value.ToString() + ")";
                    }
                    else 
                    {
                        display += "*" + value.ToString();
                    }
                    break;
                case Ops.Divide:
                    if (value < 0)
                    {
                        display += "/(" + value.ToString() + ")";
                    }
                    else 
                    {
                        display += "/" + value.ToString();
                    }
                    break;
                case Ops.Set:
                    display += "=" + value.ToString();
                    break;
                default:
                    return null;
            }

            return display;
        }

        #endregion

        #region IPersist

        public override void Init() {
            base.Init();
            PropertyName = "";
            GetMethodInfo = null;
            ValueString = "";
            Op = Ops.None;
            ApplyFX = "";
        }

        /// <summary>
        /// Configures the effect in code instead of from XML. Steps run in order and the first
        /// failure logs and returns false, leaving earlier fields already set. The recipient text
        /// is split on dots, so "A.B" adds tags A and B to those already held.
        /// </summary>
        public bool SetData(string name, string recipientString, string propertyName, string valueString, string opName, string applyTypeString, string unapplyTypeString)
        {
            base.Init();
            Name = name;
            
            if (!String.IsNullOrEmpty(recipientString))
            {
                string[] recipientTags = recipientString.Split('.');
                for (int tag=0;tag<recipientTags.Length;++tag)
                {
                    mRecipientTags.Add(recipientTags[tag]);
                }
            }

            PropertyName = propertyName;
            ValueString = valueString;

            // Parses into a local so Op is assigned only after success; the apply and unapply
            // types follow the same pattern.
            var op = Op;
            if (!FEnum.TryParse<Ops>(opName, ref op))       
            {
                FSim.Error("Invalid Op: " + opName);
                return false;
            }
            Op = op;

            ApplyTypes applyType = ApplyTypes.None;
            if (!FEnum.TryParse<ApplyTypes>(applyTypeString, ref applyType))
            {
                FSim.Error("FSimEffect::LoadXml: '" + applyTypeString + "' is invalid Apply type.");
                return false;
            }
            ApplyType = applyType;

            applyType = ApplyTypes.None;
            if (!FEnum.TryParse<ApplyTypes>(unapplyTypeString, ref applyType))
            {
                FSim.Error("FSimEffect::LoadXml: '" + unapplyTypeString + "' is invalid Unapply type.");
                return false;
            }
            UnapplyType = applyType;

            // Cleared first because a failed lookup would otherwise leave the getter of an earlier
            // property; PropertyName must already be set.
            GetMethodInfo = null;
            if (!UpdateGetMethod())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the Op, Property, Value and optional ApplyFX attributes after the base attributes.
        /// Property and Value are required, and the property must exist on T with a public getter,
        /// which is checked before Value is read.
        /// </summary>
        public override bool LoadXml(XmlElement root) {
            if (!base.LoadXml(root)) {
                return false;
            }

            var opName = root.GetAttrib("Op");
            var op = Op;
            if (!FEnum.TryParse<Ops>(opName, ref op)) {
                FSim.Error("Invalid Op: " + opName);
                return false;
            }
            Op = op;

            PropertyName = root.GetAttrib("Property");
            if (String.IsNullOrEmpty(PropertyName)) {
                FSim.Error("Missing property name");
                return false;
            }

            if (!UpdateGetMethod())
            {
                return false;
            }

            ValueString = root.GetAttrib("Value", "");
            if (String.IsNullOrEmpty(ValueString)) {
                FSim.Error("no value specified for property: " + PropertyName);
                return false;
            }

            ApplyFX = root.GetAttrib("ApplyFX", ApplyFX);
            
            return true;
        }

        /// <summary>
        /// Looks up PropertyName among T's public properties and stores its public getter. It logs
        /// and returns false when the property is absent or has no public getter; when the property
        /// is absent, GetMethodInfo keeps its earlier value.
        /// </summary>
        protected bool UpdateGetMethod()
        {
            var info = typeof(T).GetProperty(PropertyName);
            if (info == null)
            {
                FSim.Error("could not find property with name: " + PropertyName);
                return false;
            }

            GetMethodInfo = info.GetGetMethod();
            if (GetMethodInfo == null) {
                FSim.Error("no getter for property with name: " + PropertyName);
                return false;
            }
            return true;
        }

        #endregion

        #region ISaveRef

        /// <summary>
        /// The target must be an FSimEffectSimInt&lt;T&gt; or the cast throws; the MethodInfo
        /// reference is shared, not rebuilt.
        /// </summary>
        protected override void DeepCopyData(FSimEffect effect)
        {
            base.DeepCopyData(effect);
            FSimEffectSimInt<T> realEffect = (FSimEffectSimInt<T>)effect;
            realEffect.PropertyName = PropertyName;
            realEffect.GetMethodInfo = GetMethodInfo;
            realEffect.ValueString = ValueString;
            realEffect.Op = Op;
        }

        /// <summary>
        /// LoadInternal must read these three fields back in this exact order.
        /// </summary>
        public override void SaveInternal(FSavegameWriter writer) {
            base.SaveInternal(writer);
            
            writer.Write(PropertyName);
            writer.Write(ValueString);
            writer.WriteEnum(Op);
        }

        public override void LoadInternal(FSavegameReader reader) {
            base.LoadInternal(reader);

            PropertyName = reader.ReadString();
            // The getter is not saved, so it is rebuilt here from the loaded name.
            UpdateGetMethod();
            ValueString = reader.ReadString();
            Op = reader.ReadEnum(Ops.None);
        }

        #endregion

        #region Apply

        /// <summary>
        /// Adds one modifier entry for Op to the target's FSimInt and returns the recomputed value
        /// in finalValue. The entry is tagged with the instance ID, or -1 without an instance.
        /// Returns false when the value does not parse, and for Ops.None or any op not handled
        /// here, leaving finalValue at the unchanged value.
        /// </summary>
        protected bool Apply(T target, FSimWorld simWorld, FSimID ownerSimID, FSimEffectInstance sei, FSimTargetData parms, out int finalValue, string waitEvent = null)
        {
            // Casts the getter's result, so PropertyName must name an FSimInt property.
            FSimInt simInt = (FSimInt)GetProperty(target);

            bool didParse;
            int amount = GetValueAsInt(simWorld, parms, ValueString, ownerSimID, out didParse);
            
            // Captured before the entry is added so the delta covers only this application: Value
            // 5 with Add 3 reports 5, 8 and 3.
            var initialAmount = simInt.Value;
            finalValue = initialAmount;
            if (!didParse)
            {
                return false;
            }

            // The tag lets a later RemoveEntriesForID with the same ID take back just this
            // contribution.
            var uniqueID = -1;
            if (sei != null) uniqueID = sei.ID;

            // pass along send change events
            bool sendChange = parms.SendChangeEvents;
            // Units replace the flag with the result of ShouldSummonSensitiveChangeEventsBeSent;
            // other targets keep the value from parms.
            var unit = target as FSimUnit;
            if (unit != null) 
            {
                sendChange = this.ShouldSummonSensitiveChangeEventsBeSent(unit, parms);
            }

            switch (Op) {
                case Ops.Set: finalValue = simInt.AddSet(simWorld, ownerSimID, amount, uniqueID, waitEvent, sendChange, ApplyFX); break;
                case Ops.Add: finalValue = simInt.AddAdd(simWorld, ownerSimID, amount, uniqueID, waitEvent, sendChange, ApplyFX); break;
                case Ops.Multiply: finalValue = simInt.AddMultiply(simWorld, ownerSimID, amount, uniqueID, waitEvent, sendChange, ApplyFX); break;
                case Ops.Divide: finalValue = simInt.AddDivide(simWorld, ownerSimID, amount, uniqueID, waitEvent, sendChange, ApplyFX); break;
                default:
                    return false;
            }

            // Results are published only for named effects, keyed by Name plus a suffix and the
            // owner ID.
            if (!String.IsNullOrEmpty(Name))
            {
                parms.AddResult(Name + ".InitialValue", ownerSimID, initialAmount.ToString());
                parms.AddResult(Name + ".FinalValue",   ownerSimID, finalValue.ToString());
                parms.AddResult(Name + ".DeltaValue",   ownerSimID, (finalValue - initialAmount).ToString());
            }

            if (sei != null)
            {
                // Records on the instance which FSimInt received the entry.
                sei.SimVariable = simInt;
            }

            return true;
        }
        
        public object GetProperty(object target) {
            return FCoreUtil.SafeInvoke(GetMethodInfo, target, null);
        }

        /// <summary>
        /// Only BaseDamage produces text; other properties give an empty string. With a player, the
        /// value is evaluated against that player's world and a fresh FSimTargetData sourced from
        /// the player, and without one both are null. Only a positive Add gets a plus sign, so Add
        /// 0 gives "0" here but "+0" in GetDisplayString, and Multiply 2 gives just "2".
        /// </summary>
        public override string GetDamageString(FSimPlayer simPlayer) {
       
            if (PropertyName != "BaseDamage") {
                return "";
            }

            bool didParse = true;

            FSimWorld simWorld = null;
            FSimTargetData simTargetData = null;
            if (simPlayer != null)
            {
                simWorld = simPlayer.SimWorld;
                simTargetData = new FSimTargetData();
                simTargetData.SourceID = simPlayer.SimID;
            }
            int amount = GetValueAsInt(simWorld, simTargetData, ValueString, FSimID.Invalid, out didParse);
            if (!didParse) {
                return "";
            }

            string display = amount.ToString();
            if (Op == Ops.Add && amount > 0) {
                display = "+" + display;
            }

            return display;
        }

        #endregion

    }
}
