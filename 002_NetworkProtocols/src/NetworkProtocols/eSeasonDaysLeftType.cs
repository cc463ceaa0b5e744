/*
 * Season warning kinds whose values equal their day counts, so casting FiveDays gives 5.
 */
namespace NetworkProtocols
{
public enum eSeasonDaysLeftType { None = 0, OneDay = 1, ThreeDays = 3, FiveDays = 5 }
}
