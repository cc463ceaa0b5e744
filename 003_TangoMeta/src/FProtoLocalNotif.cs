/*
 * Describes one local notification by DBID and Name and derives its localisation keys from the
 * name. For example, Name Daily gives LocalNotif.Daily.Title and LocalNotif.Daily.Details.
 */
using System.Xml;


public class FProtoLocalNotif
{
	public int DBID {get; protected set;}
	public string Name {get; protected set;}
	public string TitleLocString
	{
		get
		{
			if(string.IsNullOrEmpty(Name))
				return "";
			
			return string.Format("LocalNotif.{0}.Title", Name);
		}
	}
	
	public string BodyLocString
	{
		get
		{
			if(string.IsNullOrEmpty(Name))
				return "";
			
			return string.Format("LocalNotif.{0}.Details", Name);
		}
	}

	public FProtoLocalNotif()
	{
		DBID = -1;
		Name = "";
		
	}

	public bool LoadXml(XmlElement root)
	{
		this.DBID = root.GetAttrib("DBID", this.DBID);
		// DBID is checked before Name is read, so a bad DBID leaves Name at its previous value.
		if(this.DBID <= 0 )
			return false;
		
		this.Name = root.GetAttrib("Name", this.Name);
		if(string.IsNullOrEmpty(this.Name) == true)
			return false;
		
		return true;
	}
}
