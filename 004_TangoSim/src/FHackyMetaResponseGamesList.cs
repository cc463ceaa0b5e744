/*
 * JSON response whose payload is a list of game infos.
 */
using System.Collections.Generic;

namespace TangoSim
{
    public class FHackyMetaResponseGamesList : FHackyMetaResponse
    {
        public List<FSimGameInfo> Games;
    }
}
