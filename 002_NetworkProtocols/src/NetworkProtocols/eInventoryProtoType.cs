/*
 * Inventory prototype kinds, numbered 0 to 17 without gaps; None is 0, the default.
 */
namespace NetworkProtocols
{
public enum eInventoryProtoType { None = 0, PlayerCharacter = 1, Wave = 2, Boss = 3, Gear = 4, Trap = 5, Weaver = 6, WeaverUpgrade = 7, Skin = 8, Trait = 9, TraitBuild = 10, DeckProto = 11, CraftMaterial = 12, CraftCompound = 13, Consumable = 14, Guardian = 15, Keystone = 16, Part = 17 }
}
