/*
 * Base class for cheat commands: it reports IsCheat as true, and the CheatPlayer and CheatUnit
 * commands inherit that.
 */
namespace TangoSim
{
  public class FSimCommandCheat : FSimCommand
  {
    public override bool IsCheat { get { return true; } }

    public FSimCommandCheat()
    {
    }
  }
}
