/*
 * Marks something as normal, buffed or debuffed, with Normal as zero.
 */
namespace TangoSim
{
    public enum FSimBuffStatus
    {
        Normal = 0,
        Buffed,
        Debuffed
    }
}
