/*
 * Holds one avatar definition read from an XML element and decides whether a player's requirement
 * data unlocks it. LoadXml fills the fields and builds the requirement list. CheckRequirements
 * then evaluates that list in order and passes the avatar's Name to the unlock callback once every
 * requirement holds. GetGDBID turns DBID into a global id tagged as an avatar.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace TangoMeta
{
    public class FMetaProtoAvatar
    {
        public int DBID { get; protected set; }
        public string Name { get; protected set; }
        public string Icon { get; protected set; }
        public bool LockedIsHidden { get; protected set; }

        public List<FRequirement<FMetaRequirementData>> Requirements { get; protected set; }

        public ulong GetGDBID()
        {
            ulong ret;
            FItemGDBIDHelper.GetGDBID(MetaChangeEntity.Avatar, DBID, out ret);
            return ret;
        }

        public bool LoadXml(XmlElement root)
        {
            DBID = root.GetAttrib("DBID", 0);
            Name = root.GetAttrib("Name", string.Empty);
            Icon = root.GetAttrib("Icon", string.Empty);
            LockedIsHidden = root.GetAttrib("LockedIsHidden", false);

            // The art people don't HAVE to fill these in
            if (!string.IsNullOrEmpty(Icon) && !Icon.EndsWith(".png")) {
                // For example, "hero" becomes "hero.png", and "hero.png" is left alone; an empty
                // Icon skips this step and is rejected by the check below.
                Icon += ".png";
            }

            // The list is replaced before Name and Icon are validated, so a load that fails still
            // leaves Requirements empty rather than null or holding entries from an earlier load.
            Requirements = new List<FRequirement<FMetaRequirementData>>();

            if (string.IsNullOrEmpty(Name)) {
                FCoreUtil.Error("Avatar has an invalid Name");
                return false;
            }

            if (string.IsNullOrEmpty(Icon)) {
                FCoreUtil.Error("Avatar has an invalid Icon");
                return false;
            }

            foreach (XmlNode node in root.ChildNodes) {
                if (node.NodeType == XmlNodeType.Element) {
                    XmlElement element = node as XmlElement;
                    if (element != null) {
                        if (node.Name == "Require") {
                            // Each Require element is built against the loot table manager,
                            // initialised, then loaded from the same element; a null result or a
                            // false LoadXml drops only that requirement and never fails the
                            // avatar.
                            FRequirement<FMetaRequirementData> req = FRequirement<FMetaRequirementData>.CreateFromXml(element, FMeta.LootTableManager);
                            if (req != null) {
                                req.Init();
                                bool result = req.LoadXml(element);
                                if (result)
                                    Requirements.Add(req);
                            }
                        }
                    }
                }
            }

            return true;
        }

        public bool CheckRequirements(FMetaRequirementData data, Action<string> unlockFunc)
        {
            if (Requirements != null) {
                // Stops at the first requirement that fails; an empty or null list counts as met,
                // so the callback still runs.
                for (int i = 0, count = Requirements.Count; i < count; ++i) {
                    bool requirementsMet = Requirements[i].Evaluate(data);
                    if (!requirementsMet) {
                        return false;
                    }
                }
            }

            if (unlockFunc != null)
                unlockFunc(Name);

            return true;
        }
    }
}
