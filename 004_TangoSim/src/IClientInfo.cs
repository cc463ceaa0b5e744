/*
 * Client information that can produce a deep copy of itself.
 */
namespace TangoSim
{
    public interface IClientInfo
    {
        IClientInfo DeepCopy();
    }
}
