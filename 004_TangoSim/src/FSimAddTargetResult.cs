/*
 * Holds one named target result: a name, a value string and an IgnoreSimID flag. It is read from
 * XML attributes and written to and read from savegames as three fields in a fixed order.
 */
using System;
using System.Xml;

using BXPCoreUtil;

namespace TangoSim
{
	[SaveVersion(0)]
	public class FSimAddTargetResult : ISaveRef
	{
		public string ResultName { get; protected set; }
		public string ValueString { get; protected set; }
		public bool IgnoreSimID { get; protected set; }

		public FSimAddTargetResult() { Init(); }

		/// <summary>
		/// Writes a single log line, prefixed with the given indention; the indent argument is not
		/// used.
		/// </summary>
		public void Dump(string indention, string indent, Action<string> log)
		{
			log(indention + "AddResult: Result=" + ResultName + ", Value=" + ValueString + ", IgnoreSimID=" + IgnoreSimID);
		}
		
		public void Init()
		{
			ResultName = "";
			ValueString = "";
			IgnoreSimID = false;
		}
		public FSimAddTargetResult DeepCopy()
		{
			var result = new FSimAddTargetResult();
			result.ResultName = ResultName;
			result.ValueString = ValueString;
			result.IgnoreSimID = IgnoreSimID;
			return result;
		}


		/// <summary>
		/// Each missing attribute keeps the current value, which after the constructor's Init is an
		/// empty string or false. This method always reports success.
		/// </summary>
		public bool LoadXml(XmlElement root)
		{
			ResultName = root.GetAttrib<string>("Name", ResultName);
			ValueString = root.GetAttrib<string>("Value", ValueString);
			IgnoreSimID = root.GetAttrib<bool>("IgnoreSimID", IgnoreSimID);
			return true;
		}

		/// <summary>
		/// The field order here must match LoadInternal exactly: ResultName, then ValueString, then
		/// IgnoreSimID.
		/// </summary>
		public void SaveInternal(FSavegameWriter writer)
		{
			writer.Write(ResultName);
			writer.Write(ValueString);
			writer.Write(IgnoreSimID);
		}
		public void LoadInternal(FSavegameReader reader)
		{
			ResultName = reader.ReadString();
			ValueString = reader.ReadString();
			IgnoreSimID = reader.ReadBool();
		}
	}


}
