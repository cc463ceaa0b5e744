/*
 * Map game types, numbered 0 to 5 without gaps; None is 0.
 */
namespace NetworkProtocols
{
public enum eMapGameType { MapGameType_None = 0, MapGameType_Classic = 1, MapGameType_Tutorial = 2, MapGameType_PvE = 3, MapGameType_Survival = 4, MapGameType_Rift = 5 }
}
