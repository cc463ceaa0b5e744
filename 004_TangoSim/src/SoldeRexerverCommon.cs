/*
 * Configures, but does not start, a Process for the game server executable with arguments taken
 * from the parameters. On success it logs and returns true with the process in the out parameter;
 * on an exception it logs an error, outputs null and returns false.
 */
using System;
using System.Diagnostics;

namespace TangoSim
{
    public class SoldeRexerverCommon
    {
        public static bool PrepareGameServerProcess(SoldeRexerverParameters parameters, out Process gameServerProcess)
        {
            // Built outside the try, so an exception here reaches the caller instead of producing
            // a false return.
            string gameServerArgStr = parameters.GetOrBuildArguments();

            try
            {
                Process p = new Process();
                p.StartInfo.FileName = parameters.ServerExe;
                p.StartInfo.Arguments = gameServerArgStr;

                gameServerProcess = p;

                FCoreUtil.Log("Spawned game server for game guid " + parameters.GameGuid + ": " + gameServerArgStr);
            }
            catch (Exception e)
            {
                FCoreUtil.Error("Failed to prepare game server process'" + parameters.ServerExe + " " + gameServerArgStr + "':" + e.ToString());
                gameServerProcess = null;
                return false;
            }

            return true;
        }
    }
}
