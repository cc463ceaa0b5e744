/// <summary>
/// What a crafting item makes: a card of a rarity, ink of a rarity, or a chosen card of a rarity. The
/// values count from 0 in this order, so SpecificCardBasic + a card's rarity ID gives the chosen card
/// mode for that rarity (FCraftingItem.Create).
/// </summary>
public enum CraftMode
{
	CardNone,
	CardBasic,
	CardRare,
	CardFantastic,
	CardEpic,
	CardLegendary,
	InkNone,
	InkRare,
	InkFantastic,
	InkEpic,
	InkLegendary,
	SpecificCardBasic,
	SpecificCardRare,
	SpecificCardFantastic,
	SpecificCardEpic,
	SpecificCardLegendary
}
