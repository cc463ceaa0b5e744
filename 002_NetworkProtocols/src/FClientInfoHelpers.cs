using System.Xml;
using TangoSim;

/// <summary>
/// The client's side of the sim's ClientInfo floaters: FSim hands each proto unit's and spell's
/// ClientInfo element to these loaders, and the client reads the results back through GetClientInfo.
/// </summary>
public static class FClientInfoHelpers
{
	/// <summary>
	/// Without an element the existing info is kept, or a default one is made.
	/// </summary>
	public static IClientInfo LoadSimProtoUnitClientInfo(XmlElement element, IClientInfo existing) {
		FSimProtoUnitClientInfo info = existing as FSimProtoUnitClientInfo;
		if (info == null) {
			info = new FSimProtoUnitClientInfo();
			info.Init();
		}
		if (element != null) {
			info.LoadXml(element);
		}
		return info;
	}

	public static IClientInfo LoadSimSpellClientInfo(XmlElement element, IClientInfo existing) {
		FSimSpellClientInfo info = existing as FSimSpellClientInfo;
		if (info == null) {
			info = new FSimSpellClientInfo();
			info.Init();
		}
		if (element != null) {
			info.LoadXml(element);
		}
		return info;
	}

	public static FSimProtoUnitClientInfo GetClientInfo(FSimProtoUnit protoUnit) {
		return protoUnit != null ? protoUnit.ClientInfo as FSimProtoUnitClientInfo : null;
	}

	public static FSimSpellClientInfo GetClientInfo(FSimSpell spell) {
		return spell != null ? spell.ClientInfo as FSimSpellClientInfo : null;
	}
}
