/*
 * Loads local notification prototypes from LocalNotif elements and indexes them by DBID and by
 * Name, alongside a list kept in load order. LoadXml returns false at the first notif that fails
 * its own validation or repeats an earlier DBID or Name. Notifs added before that point stay in
 * all three collections.
 */
using System.Xml;
using System.Collections.Generic;

public class FNotifManager 
{
	public Dictionary<int, FProtoLocalNotif> LocalNotifsByDBID { get; protected set; }
	public Dictionary<string, FProtoLocalNotif> LocalNotifsByName { get; protected set; }
	public List<FProtoLocalNotif> LocalNotifs { get; protected set; }
	
	public FNotifManager()
	{
		LocalNotifs = new List<FProtoLocalNotif>();
		LocalNotifsByDBID = new Dictionary<int, FProtoLocalNotif>();
		LocalNotifsByName = new Dictionary<string, FProtoLocalNotif>();
	}

	public bool LoadXml(XmlElement root)
	{

		foreach ( XmlNode node in root.ChildNodes )
		{
			
			if(node.NodeType != XmlNodeType.Element )
				continue;
			
			XmlElement xmlElement = node as XmlElement;
			if(xmlElement.Name != "LocalNotif" )
				continue;
			
			FProtoLocalNotif localNotif = new FProtoLocalNotif();
			if(localNotif == null)
				return false;
			
			if(localNotif.LoadXml(xmlElement) == false)
				return false;
			
			// Both keys are checked before any Add, which keeps the list and both dictionaries in
			// step and stops Dictionary.Add from throwing on a repeated key.
			if(LocalNotifs.FindIndex(x => (x.DBID == localNotif.DBID || x.Name == localNotif.Name) ) != -1)
			{
				// dupe!
				return false;
			}
			
			LocalNotifs.Add( localNotif );
			LocalNotifsByName.Add( localNotif.Name, localNotif );
			LocalNotifsByDBID.Add( localNotif.DBID, localNotif );
		}
		
		return true;
	}

	public FProtoLocalNotif GetProtoLocalNotif(int dbid)
	{
		// DBIDs of zero or below are never stored, because FProtoLocalNotif.LoadXml rejects them.
		if(dbid <= 0)
			return null;
		
		FProtoLocalNotif proto = null;
		if(LocalNotifsByDBID.TryGetValue(dbid, out proto) == false )
			return null;
		
		return proto;
	}
	
	public FProtoLocalNotif GetProtoLocalNotif(string name)
	{
		if(string.IsNullOrEmpty(name))
			return null;
		
		FProtoLocalNotif proto = null;
		if(LocalNotifsByName.TryGetValue(name, out proto) == false )
			return null;
		
		return proto;
	}
	
}
