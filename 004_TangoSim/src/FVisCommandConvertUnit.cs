/*
 * Records a unit changing owner from one player ID to another. It serializes the unit ID, old
 * player ID and new player ID in that order.
 */
using BXPCoreUtil;

namespace TangoSim
{
    public class FVisCommandConvertUnit : FVisCommand
    {
        public override CommandTypes CommandType { get { return CommandTypes.ConvertUnit; } }
        public int UnitID = -1;
        
        public int OldPlayerID = -1;
        public int NewPlayerID = -1;

        public FVisCommandConvertUnit() { }
        /// <summary>
        /// Only the unit's ID is kept. An instance built with the empty constructor holds -1 in all
        /// three until NetRead fills them.
        /// </summary>
        public FVisCommandConvertUnit(FSimUnit unit, int oldPlayerID, int newPlayerID)
        {
            this.UnitID = unit.ID;

            this.OldPlayerID = oldPlayerID;
            this.NewPlayerID = newPlayerID;
        }

        public override void NetWrite(FBinWriter writer)
        {
            base.NetWrite(writer);

            writer.Write(UnitID);

            writer.Write(OldPlayerID);
            writer.Write(NewPlayerID);
        }

        public override void NetRead(FBinReader reader)
        {
            base.NetRead(reader);

            UnitID = reader.ReadInt();

            OldPlayerID = reader.ReadInt();
            NewPlayerID = reader.ReadInt();
        }
    }
}
