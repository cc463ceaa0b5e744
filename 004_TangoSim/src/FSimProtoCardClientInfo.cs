using System.Linq;
using BXPCoreUtil;
using System.Xml;

namespace TangoSim
{
    //We'll create one of these for each object in XML from the Client section of each card
    public class FSimProtoCardClientInfo
    {
        #region ---Public Properties---
        public string CardImpactEffect { get; protected set; }
        public float CardPlayedAnimTime { get; protected set; }
        public float CardPlayedUnblockPercent { get; protected set; }    //Amount of the CardPlayedAnimTime that should wait before the next command is issued to the client. Default is 1, so wait the whole time
        #endregion

        #region ---Methods---
        public FSimProtoCardClientInfo()
        {
            // Set here so that, when the XML leaves the attribute out, the default of waiting the
            // whole animation time stays in place.
            CardPlayedUnblockPercent = 1.0f;
        }

        /// <summary>
        /// Each attribute falls back to the current value, so values not in the XML keep the
        /// constructor defaults.
        /// </summary>
        public void LoadXml(XmlElement root)
        {
            CardImpactEffect = root.GetAttrib("CardImpactEffect", CardImpactEffect);
            CardPlayedAnimTime = root.GetAttrib("CardPlayedAnimTime", CardPlayedAnimTime);
            CardPlayedUnblockPercent = root.GetAttrib("CardPlayedUnblockPercent", CardPlayedUnblockPercent);
        }

        /// <summary>
        /// Every member is a string or float, so copying the three values fully separates the copy
        /// from the original.
        /// </summary>
        public FSimProtoCardClientInfo DeepCopy()
        {
            FSimProtoCardClientInfo c = new FSimProtoCardClientInfo();
            c.CardImpactEffect = CardImpactEffect;
            c.CardPlayedAnimTime = CardPlayedAnimTime;
            c.CardPlayedUnblockPercent = CardPlayedUnblockPercent;
            return c;
        } 
        #endregion

    }
}
