/*
 * Maps the "Type" attribute of a requirement XML element to a new instance of the matching meta
 * requirement subclass. It is also the common base those subclasses derive from, and it binds them
 * to FMetaRequirementData as the input they evaluate against. Each concrete subclass overrides
 * copying, XML loading, savegame serialization and EvaluateCore.
 */
using System;
using System.Xml;

namespace TangoMeta {
	public class FMetaRequirement : FRequirement<FMetaRequirementData> {
		/// <summary>
		/// Hides the base factory of the same name. Matching is exact and case-sensitive, so
		/// "mapcomplete" falls through to the warning and a null result, which callers must handle.
		/// </summary>
		public static new FRequirement<FMetaRequirementData> AllocateRequirementForXmlElement(XmlElement element) {
			var type = element.GetAttribute("Type");
		
			switch (type) {
				case "MapComplete": return new FMetaRequirementMapComplete();
				case "PlayerLevel": return new FMetaRequirementPlayerLevel();
				case "CardEncountered": return new FMetaRequirementCardEncountered();
				case "StatsInt": return new FMetaRequirementStatsInt();
				case "FinishCountDown": return new FMetaRequirementFinishCountDown();
				case "FTUEDone": return new FMetaRequirementFTUEDone();
				case "SerenityAccount": return new FMetaRequirementSerenityAccount();
				case "PlayerFeatureUnlocked": return new FMetaRequirementPlayerFeatureUnlocked();
				case "PlayerFlagUnlocked": return new FMetaRequirementPlayerFlagUnlocked();
				case "CraftSlotValue": return new FMetaRequirementCraftSlotValue();
				case "ExperimentVariant": return new FMetaRequirementExperimentVariant();
				case "QuestComplete": return new FMetaRequirementQuestComplete();
				case "UIViewed": return new FMetaRequirementUIViewed();
				case "UniqueCardsOwned": return new FMetaRequirementUniqueCardsOwned();
				case "SlottableCardsOwned": return new FMetaRequirementSlottableCardsOwned();
				case "CardsEarned": return new FMetaRequirementCardsEarned();
			}

			FCoreUtil.Warning ("Unknown MetaRequirement type '{0}'", type);

			return null;
		}

		/// <summary>
		/// Returns null at this level; each concrete subclass shown replaces it with one that
		/// builds its own type and copies itself into it.
		/// </summary>
		public override FRequirement<FMetaRequirementData> CreateDeepCopy() {
            return null;
		}
	}
}
