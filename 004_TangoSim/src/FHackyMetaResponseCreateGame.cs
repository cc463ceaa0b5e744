/*
 * JSON response whose payload is the info for the single created game.
 */
namespace TangoSim
{
    public class FHackyMetaResponseCreateGame : FHackyMetaResponse
    {
        public FSimGameInfo Game; 
    }
}
