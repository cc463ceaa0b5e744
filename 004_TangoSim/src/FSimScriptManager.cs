/*
 * Static script functions that can be looked up by name; Get<T> resolves a static method of this
 * class into a delegate of type T through FCoreUtil.GetStaticDelegate, and Foobar is a sample that
 * logs whether the unit's player has the turn.
 */
namespace TangoSim
{
    public class FSimScriptManager
    {  // For testing functions in <trigger-action>, etc.

        /// <summary>
        /// Logs one of two lines depending on whether the unit's PlayerID equals its world's
        /// TurnPlayerID, and always returns 0; unit and unit.SimWorld must be non-null.
        /// </summary>
        public static int Foobar(FSimUnit unit, FSimEffectInstance sei, FSimTargetData parms)
        {
            if (unit.PlayerID == unit.SimWorld.TurnPlayerID)
            {
                FSim.LogFile("Foobar script, Unit=" + unit.LogName + ", MY PLAYER's turn." );
            }
            else
            {
                FSim.LogFile("Foobar script, Unit=" + unit.LogName + ", not my player's turn." );
            }

            return 0;
        }

        /// <summary>
        /// name refers to a static method of FSimScriptManager, and silent is passed through
        /// unchanged; T must be a reference type such as a delegate.
        /// </summary>
        public static T Get<T>(string name, bool silent = false) where T : class
        {
            return FCoreUtil.GetStaticDelegate<T>(typeof(FSimScriptManager), name, silent);
        }
    }
}
