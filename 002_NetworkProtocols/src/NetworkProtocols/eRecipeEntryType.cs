/*
 * Recipe entry kinds: material, compound, or soft or hard currency; Material is 0.
 */
namespace NetworkProtocols
{
public enum eRecipeEntryType { Material = 0, Compound = 1, CurrencySoft = 2, CurrencyHard = 3 }
}
