/*
 * Holds the protocol version string and reads its dot-separated parts as numbers.
 */
using UnityEngine;
using System;


namespace NetworkProtocols
{
	public static class ProtocolVersion
	{
		public static string cProtocolVersion = "1.0.0.496";
	}
	
	
	public static class ProtocolVersionHelper
	{
		public static uint GetBuildVersion()
		{
			return Convert.ToUInt32(ProtocolVersion.cProtocolVersion.Split('.')[3]);
		}
		
		public static uint GetHotfixVersion()
		{
			return Convert.ToUInt32(ProtocolVersion.cProtocolVersion.Split('.')[2]);
		}
	}


}
