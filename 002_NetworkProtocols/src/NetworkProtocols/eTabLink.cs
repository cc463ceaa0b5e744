/*
 * Store or menu tabs a link can open, numbered 0 to 12; None is 0.
 */
namespace NetworkProtocols
{
public enum eTabLink { None = 0, GoldPage = 1, FeaturedPage = 2, Skins = 3, Heroes = 4, Bosses = 5, Chests = 6, Minions = 7, Traps = 8, Gear = 9, Traits = 10, Leaderboards = 11, Challenge = 12 }
}
