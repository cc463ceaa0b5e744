/*
 * Packet carrying one client version number, written as a format-version uint followed by the int.
 * Reading stops at any version newer than it writes.
 */
namespace TangoMeta {
	using System;

	public class FServerHello : IBinReadWrite {
		private const uint cCurrentVersion = 0;
		public uint Version { get; protected set; }

		public int ClientVersion { get; set; }

		public bool BinRead( FBinReader reader ) {
			this.Version = reader.ReadUInt();
			// A newer version returns false without reading ClientVersion.
			if( this.Version > cCurrentVersion ) {
				FCoreUtil.Warning( "FServerHello packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion );
				return false;
			}

			this.ClientVersion = reader.ReadInt();
			return true;
		}

		public void BinWrite( FBinWriter writer ) {
			writer.Write( cCurrentVersion );

			writer.Write( this.ClientVersion );
		}
	}
}
