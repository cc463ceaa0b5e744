/*
 * Selects how the sim runs: server, client, local or observer.
 */
namespace TangoSim
{
    public enum SimModes
    {
        Server,
        Client,
        Local,
        Observer,
    }
}
