/*
 * Keeps player statistics: two session totals plus named counter items, with XML save and load.
 * Init finds the public FStatItem fields by reflection, registers each one in mItems under its
 * field name and forwards each item's ChangeEvent to StatChangeEvent. Init, or PreInit, which
 * clears everything first, must run before lookups, level or session starts, logging or saving can
 * see those items. GetOrCreateStat and LoadXml can add items that have no field.
 */
using System; 
using System.Collections.Generic; 
using System.Reflection;
using System.Xml; 
using Newtonsoft.Json; 
 

 
public class FStat { 
	 
	protected int mSessionCount; 
	[JsonProperty]  
	public int SessionCount {  
	    get { return mSessionCount; }  
	    // These setters raise StatChangeEvent; PreInit and LoadXml write the backing fields
	    // directly and raise nothing.
	    protected set { mSessionCount = value; OnStatChange(); }  
	} 
	 
	protected int mLifetimeSessionTime; 
	[JsonProperty]  
	public int LifetimeSessionTime {  
	    get { return mLifetimeSessionTime; }  
	    protected set { mLifetimeSessionTime = value; OnStatChange(); }  
	} 
	 
	public event Action StatChangeEvent; 
	 
	public FStatItemCounterInt ServerRequests = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt WinGame = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt WinCoOp = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt WinPvP = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt RabbitSummons = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt PirateSummons = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt PeasantKills = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt HeroKills = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt TotemKills = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt CardsPlayed = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt CheapCardsPlayed = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt ExpensiveCardsPlayed = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt SpellsPlayed = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt StepsWalked = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt DamageDone = new FStatItemCounterInt(); 
	 
	public FStatItemCounterInt DamageReceived = new FStatItemCounterInt(); 
 
	/// <summary>
	/// Registered entries are the same objects as the public fields, so a change made through
	/// either is seen by both.
	/// </summary>
	protected Dictionary<string, FStatItem> mItems = new Dictionary<string, FStatItem>(); 
	  
	 
	public FStat() { 
	} 
 
	public void PreInit() { 
		mItems.Clear(); 
		mSessionCount = 0; 
		mLifetimeSessionTime = 0; 
 
		Init(); 
	} 
	 
	public void Init() { 
		BindingFlags lItemFlags = BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public; 
		// Reflection runs on typeof(FStat), not GetType(), so only fields visible on FStat are
		// registered.
		FieldInfo[] lClassFields = typeof(FStat).GetFields(lItemFlags); 
		foreach(FieldInfo lFieldInfo in lClassFields) { 
			if(typeof(FStatItem).IsAssignableFrom(lFieldInfo.FieldType) == true) { 
				FStatItem lStatItem = lFieldInfo.GetValue(this) as FStatItem; 
				mItems[lFieldInfo.Name] = lStatItem; 
				lStatItem.Name = lFieldInfo.Name; 
				 
				// Removing the handler before adding it keeps repeated Init calls from subscribing
				// twice.
				lStatItem.ChangeEvent -= OnStatChange; 
				lStatItem.ChangeEvent += OnStatChange; 
			} 
		} 
	} 
 
	/// <summary>
	/// Returns an existing item under that name even if it is not a T; a new T is created and
	/// registered only when the name is free.
	/// </summary>
	public FStatItem GetOrCreateStat<T>(string name) 
		where T : FStatItem, new() { 
 
		FStatItem lItem = GetStat(name); 
		if(lItem != null) { 
			return lItem; 
		} 
 
		lItem = new T(); 
		mItems[name] = lItem;  
		lItem.Name = name; 
 
		return lItem; 
	} 
 
	public FStatItem GetStat(string name) { 
		FStatItem lResult = null;  
		mItems.TryGetValue(name, out lResult); 
		return lResult; 
	} 
 
	public void LevelStart() { 
		foreach(KeyValuePair<string, FStatItem> lPair in mItems) { 
			lPair.Value.LevelStart(); 
		} 
	} 
	 
	public void SessionStart() { 
		 
		int lCurrentSessionTime = 0; 
		if(FApp.PlayerMeta != null) { 
			// The previous session's length is the gap between PlayerMeta's saved and start times,
			// truncated to whole seconds; a negative gap counts as 0. Example: start 10:00:00 and
			// save 10:15:30 add 930 seconds.
			lCurrentSessionTime = (int)(FApp.PlayerMeta.SessionSavedDateTime - FApp.PlayerMeta.SessionStartDateTime).TotalSeconds; 
		} 
 
		if(lCurrentSessionTime < 0) { 
			lCurrentSessionTime = 0; 
		} 
		 
		LifetimeSessionTime += lCurrentSessionTime; 
		// Each of these two setters raises StatChangeEvent once.
		SessionCount++; 
 
		if(FApp.PlayerMeta != null) { 
			FApp.PlayerMeta.SessionStartDateTime = DateTime.UtcNow; 
		} 
 
		foreach(KeyValuePair<string, FStatItem> lPair in mItems) { 
			lPair.Value.SessionStart(); 
		} 
	} 
 
	public void Log() { 
		foreach(KeyValuePair<string, FStatItem> lPair in mItems) { 
			lPair.Value.Log(); 
		} 
	} 
	 
	/// <summary>
	/// Writes a Stats child with the two totals, plus one Stat element per item carrying its key
	/// and type name; each item then writes its own values.
	/// </summary>
	public void SaveXml(XmlElement root) { 
		root = root.AddChild("Stats"); 
		root.AddAttribute("SessionCount", mSessionCount); 
		root.AddAttribute("LifetimeSessionTime", mLifetimeSessionTime); 
 
		foreach(KeyValuePair<string, FStatItem> lPair in mItems) { 
			XmlElement lChild = root.AddChild("Stat", null, "Name", lPair.Key); 
			lChild.AddAttribute("Type", lPair.Value.GetType().ToString()); 
			 
			lPair.Value.SaveXml(lChild); 
		} 
	} 
 
	/// <summary>
	/// Only FStatItemCounterInt is recognised; any other name returns null, and LoadXml then skips
	/// that element.
	/// </summary>
	public Type GetTypeFromName(string typeName) { 
		if(typeName == "FStatItemCounterInt") { 
			return typeof(FStatItemCounterInt); 
		} 
 
		return null; 
	} 
 
	public void LoadXml(XmlElement root) { 
		root = root.GetChild("Stats"); 
		if(root == null) { 
			return; 
		} 
		 
		// The current totals are passed to GetAttrib as the fallback values.
		mSessionCount = root.GetAttrib("SessionCount", mSessionCount); 
		mLifetimeSessionTime = root.GetAttrib("LifetimeSessionTime", mLifetimeSessionTime); 
 
		// Skips elements with no name, no type, an unknown type, or a type that differs from the
		// existing item of that name; a name not yet registered creates a new item.
		foreach(XmlNode lChild in root.ChildNodes) { 
			if(lChild.NodeType != XmlNodeType.Element) { 
				continue; 
			} 
 
			XmlElement lElement = lChild as XmlElement; 
 
			string lName = lElement.GetAttrib("Name"); 
			if(lName == null) { 
				continue; 
			} 
 
			string lTypeName = lElement.GetAttrib("Type"); 
			if(lTypeName == null) { 
				continue; 
			} 
 
			Type lType = GetTypeFromName(lTypeName); 
			if(lType == null) { 
				continue; 
			} 
 
			FStatItem lStatItem = GetStat(lName); 
			if(lStatItem != null) { 
				if(lType != lStatItem.GetType()) { 
					continue; 
				} 
			} else { 
				lStatItem = Activator.CreateInstance(lType) as FStatItem; 
				mItems[lName] = lStatItem; 
				lStatItem.Name = lName; 
			} 
 
			lStatItem.LoadXml(lElement); 
		} 
	} 
	 
	protected void OnStatChange() { 
		if(StatChangeEvent != null) { 
			StatChangeEvent(); 
		} 
	} 
 
	public void TrackCardPlayed(string cardName) { 
	} 
 
	public void TrackStepsWalked(int count) { 
		StepsWalked.Add(count); 
	} 
 
	public void TrackDamageDone(int count) { 
		DamageDone.Add(count); 
	} 
 
	public void TrackDamageReceived(int count) { 
		DamageReceived.Add(count); 
	} 
} 
