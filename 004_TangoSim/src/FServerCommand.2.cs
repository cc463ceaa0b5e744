using BXPCoreUtil;

namespace TangoSim
{
	public class FServerCommandAck : FServerCommand
	{

		public int MessageID = 0;

		public override CommandTypes CommandType { get { return CommandTypes.Ack; } }
		/// <summary>
		/// An ack is never acknowledged itself, which keeps two peers from acking each other
		/// endlessly.
		/// </summary>
		public override bool ShouldAck { get { return false; } }

		/// <summary>
		/// The message ID is written after the base fields, so NetReadInternal must read them back
		/// in the same order.
		/// </summary>
		protected override void NetWriteInternal(FBinWriter writer)
		{
			base.NetWriteInternal(writer);
			writer.Write(MessageID);
		}
		protected override void NetReadInternal(FBinReader reader)
		{
			base.NetReadInternal(reader);
			MessageID = reader.ReadInt();
		}
		
		public override string ToStringInternal()
		{
			return "MessageID: " + MessageID;
		}
	}
	public class FServerCommandDisconnect : FServerCommand
	{
		public string Detail { get; set; }

		public override CommandTypes CommandType { get { return CommandTypes.Disconnect; } }
		
		protected override void NetWriteInternal(FBinWriter writer)
		{
			base.NetWriteInternal(writer);
			// Detail may be null, so the nullable string form is used in both directions.
			writer.WriteNullableString(Detail);
		}
		protected override void NetReadInternal(FBinReader reader)
		{
			base.NetReadInternal(reader);
			Detail = reader.ReadNullableString();
		}
	}
}
