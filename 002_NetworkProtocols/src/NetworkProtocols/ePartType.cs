/*
 * Part types, numbered 0 to 10 without gaps; TS_None is 0, the default.
 */
namespace NetworkProtocols
{
public enum ePartType { TS_None = 0, TS_Trigger = 1, TS_Resonator = 2, TS_Cladding = 3, TS_Spring = 4, TS_Field = 5, TS_Frame = 6, TS_Accumualtor = 7, TS_Components = 8, TS_Coil = 9, TS_Attuner = 10 }
}
