/*
 * Command without fields of its own, identified only by its PostLoadMap type.
 */
namespace TangoSim
{
  public class FSimCommandPostLoadMap : FSimCommand
  {
    public override CommandTypes CommandType { get { return CommandTypes.PostLoadMap; } }

    public FSimCommandPostLoadMap()
    {
    }
    
  }
}
