/*
 * Maps material types to icon file names. It also parses material names into MaterialType without
 * regard to case, returning "" or 0 whenever parsing or lookup fails.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    public static class FMaterialCostHelper
    {
        /// <summary>
        /// Each SealRarityN maps to the file numbered N-1, and Ink shares the SealRarity4 file.
        /// </summary>
        static Dictionary<MaterialType, string> MaterialToIcon = new Dictionary<MaterialType, string>()
        {
            {MaterialType.Gold, "IconGold.96.png"},
            {MaterialType.Gems, "IconGems.96.png"},
            {MaterialType.Ink, "SealRarity4.Small.png"},
            {MaterialType.SealRarity1, "SealRarity0.Small.png"},
            {MaterialType.SealRarity2, "SealRarity1.Small.png"},
            {MaterialType.SealRarity3, "SealRarity2.Small.png"},
            {MaterialType.SealRarity4, "SealRarity3.Small.png"},
            {MaterialType.SealRarity5, "SealRarity4.Small.png"},
        };

        /// <summary>
        /// An empty ResourceName becomes "SealRarity" plus the rarity DBID; for example, RarityDBID
        /// 3 resolves to "SealRarity2.Small.png".
        /// </summary>
        public static string GetMaterialIcon(FProtoRecipeSlot recipeCostSlot)
        {
            string resourceName = recipeCostSlot.ResourceName;
            if (string.IsNullOrEmpty(recipeCostSlot.ResourceName))
            {
                resourceName = string.Format("SealRarity{0}", recipeCostSlot.RarityDBID);
            }

            try 
            {
                var materialType = (MaterialType)Enum.Parse(typeof(MaterialType), resourceName, true);
                return GetMaterialIcon(materialType);
            }
            catch (Exception) 
            {
            }

            // Reached when parsing throws, since the exception is swallowed.
            return "";
        }

        public static string GetMaterialIcon(MaterialType materialType)
        {
            // Types without an entry, or any that cannot be parsed, yield "".
            if (MaterialToIcon.ContainsKey(materialType))
            {
                return MaterialToIcon[materialType];
            }
            return "";
        }

        /// <summary>
        /// Returns the integer value of the parsed enum member. Null or unknown names end up in the
        /// catch and yield 0.
        /// </summary>
        public static int GetSealRarityDBID(string sealRarityString)
        {
            try
            {
                var materialType = (MaterialType)Enum.Parse(typeof(MaterialType), sealRarityString, true);
                return (int)materialType;
            }
            catch (Exception)
            {
            }

            return 0;
        }
    }
}
