/*
 * Carries a nickname check result as a versioned binary record: the version, then the status as
 * its enum name, then the suggested name.
 */
using TangoMeta;

namespace TangoMeta
{
	public class FNicknameResultData : IBinReadWrite
	{
		const uint cCurrentVersion = 0;
		public NicknameResultStatus Status { get; set; }
		public string SuggestedName { get; set; }

		public FNicknameResultData()
		{
			SuggestedName = "";
		}

		/// <summary>
		/// Refuses any version above 0; an unrecognised status name becomes None instead of failing
		/// the read.
		/// </summary>
		public bool BinRead(FBinReader reader)
		{
			uint version = reader.ReadUInt();
			if (version > cCurrentVersion)
			{
				FCoreUtil.Warning("FNicknameResultData packet version ({0}) is a higher than we understand ({1})", version, cCurrentVersion);
				return false;
			}

			string enumAsString = reader.ReadString();
			NicknameResultStatus statusTmp = NicknameResultStatus.None;
			if (!FEnum.TryParse<NicknameResultStatus>(enumAsString, ref statusTmp))
			{
				statusTmp = NicknameResultStatus.None;
			}

			Status = statusTmp;
			SuggestedName = reader.ReadString();

			return true;
		}

		/// <summary>
		/// Must write the fields in the same order that BinRead reads them.
		/// </summary>
		public void BinWrite(FBinWriter writer)
		{
			writer.Write(cCurrentVersion);
			writer.Write(Status.ToString());
			writer.Write(SuggestedName);
		}
	}
}
