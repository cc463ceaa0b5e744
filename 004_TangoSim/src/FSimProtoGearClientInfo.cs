/*
 * Holds gear presentation data read from an XML element: a default GO tree name, a prefab name, a
 * custom projectile and a list of per-unit GO tree overrides taken from UnitSpecific child
 * elements. GetGearGoTree picks the override for a unit name or falls back to the default. LoadXml
 * treats current values as defaults for missing attributes and appends overrides to the list, so
 * loading more than once adds to the entries.
 */
using System.Collections.Generic;
using System.Xml;

namespace TangoSim
{
    public class FSimProtoGearClientInfo
    {
        protected string GOTreeName { get; set; }
        public string AttachBone { get; protected set; }
        public string PrefabName { get; protected set; }
        public string CustomProjectile { get; protected set; }
        public List<UnitSpecific> UnitSpecificGear = new List<UnitSpecific>();

        public class UnitSpecific
        {
            public string Name { get; protected set; }
            public string GOTreeName { get; protected set; }

            public void LoadXml(XmlElement root)
            {
                Name = root.GetAttrib("Name");
                GOTreeName = root.GetAttrib("GOTree");
            }
        }

        /// <summary>
        /// Linear search in which the first entry whose Name exactly equals unitName wins; with no
        /// match, or an empty list, the default GOTreeName is returned.
        /// </summary>
        public string GetGearGoTree(string unitName)
        {
            for(int i=0; i<UnitSpecificGear.Count; i++)
            {
                var unitSpecific = UnitSpecificGear[i];
                if (unitSpecific.Name == unitName)
                    return unitSpecific.GOTreeName;
            }
            return GOTreeName;
        }

        public void LoadXml(XmlElement root)
        {
            GOTreeName = root.GetAttrib("GOTree", GOTreeName);
            // AttachBone is always reset to null, whatever the XML holds.
            AttachBone = null; // always null
            PrefabName = root.GetAttrib("PrefabName", PrefabName);
            // With no CustomProjectile attribute this takes PrefabName as read on the line above,
            // so these two lines must stay in this order.
            CustomProjectile = root.GetAttrib("CustomProjectile", PrefabName);

            // Only element children named UnitSpecific are read; text nodes, comments and other
            // elements are skipped.
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlElement e = node as XmlElement;
                    if (e.Name == "UnitSpecific")
                    {
                        var us = new UnitSpecific();
                        us.LoadXml(e);
                        UnitSpecificGear.Add(us);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new instance and copies the four string properties through an object
        /// initializer; the protected setters are reachable because the initializer runs inside the
        /// class.
        /// </summary>
        public FSimProtoGearClientInfo DeepCopy()
        {
            return new FSimProtoGearClientInfo()
            {
                GOTreeName = GOTreeName,
                AttachBone = AttachBone,
                PrefabName = PrefabName,
                CustomProjectile = CustomProjectile,
            };
        }
    }
}
