/*
 * Contract for sending one analytics event through a given transport.
 */
namespace TangoMeta
{
    public interface ITangoAnalyticsManager
    {
        void SendAnalyticsEvent(TangoAnalyticsTransportBase transport);
    }
}
