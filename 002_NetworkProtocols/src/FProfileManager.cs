/*
 * Keeps a static, name-keyed registry of player profiles, each naming its own data and meta save
 * files, and persists the whole set with the active profile's name to one XML file through
 * FSaveFile. Init must run first: it loads that file, or builds a Default and an Online profile
 * when there is nothing to load. Every change to the set or to the active profile rewrites the
 * file through Save. Switching the active profile reloads the player data from the new profile and
 * then raises the active-changed event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

public class FProfileManager
{
	// ====================================================================================================================
	// Static
	// ====================================================================================================================

	protected const string sProfilesFilename = "PlayerProfiles.xml";
	/// <summary>
	/// Profile named this sorts first, is never deletable, and keeps its files on delete.
	/// </summary>
	protected const string sDefaultProfileName = "Default";

	public static string sOnlineProfileName = "Online";
	public static string sOfflineProfileName = "Offline";

	/// <summary>
	/// Assigned by Init; Save writes through it, so any change before Init has nowhere to go.
	/// </summary>
	protected static FSaveFile sSaveFile = null;
	protected static Dictionary< string, Profile > sProfiles = new Dictionary< string, Profile >();
	/// <summary>
	/// Key of the active profile in sProfiles; the ActiveProfile getter looks it up directly.
	/// </summary>
	protected static string sActiveProfileName = null;
	protected static event System.Action mActiveChanged;
	protected static event System.Action mProfileListChanged;

	private FProfileManager()
	{
	}

	/// <summary>
	/// Removing before adding keeps a handler from being subscribed twice, so repeated calls with
	/// the same delegate still fire it once.
	/// </summary>
	public static void AddActiveChangedEvent( System.Action action )
	{
		mActiveChanged -= action;
		mActiveChanged += action;
	}
	public static void RemoveActiveChangedEvent( System.Action action )
	{
		mActiveChanged -= action;
	}

	// Profile Properties and Functions
	// ----------------------------------------------------------------
	public class Profile
	{
		protected string mName;
		/// <summary>
		/// Per-profile file names; the defaults embed the profile name, so profile "A" gets
		/// "PlayerData_A.xml" and "PlayerMeta_A.xml".
		/// </summary>
		protected string mLocalFilename;
		protected string mMetaFilename;
		protected bool mOnline;
		protected bool mEmulatedOnline;
		/// <summary>
		/// MinValue marks a profile that has never been saved; see Empty.
		/// </summary>
		protected System.DateTime mSaveTime = System.DateTime.MinValue;
		public Profile( string name, bool online, bool emulatedOnline, string localFilename = null, string metaFilename = null )
		{
			if ( localFilename == null )
			    localFilename = "PlayerData_" + name + ".xml";
			if ( metaFilename == null )
			    metaFilename = "PlayerMeta_" + name + ".xml";
			mName = name;
			mLocalFilename = localFilename;
			mMetaFilename = metaFilename;
			mOnline		= online;
			mEmulatedOnline = emulatedOnline;
		}
		public string	Name				{ get { return mName; } }
		public System.DateTime 
						SaveTime			{ get { return mSaveTime; } }
		public string	LocalFilename		{ get { return mLocalFilename; } }
		public string	MetaFilename		{ get { return mMetaFilename; } }
		public bool		Online				{ get { return mOnline; } }
		public bool		EmulatedOnline		{ get { return mEmulatedOnline; } }
		public bool		OnlineNotEmulated	{ get { return mOnline && !mEmulatedOnline; } }
		/// <summary>
		/// Refreshes the save time first when this is the active profile, so the shown date
		/// reflects the current session.
		/// </summary>
		public string	Status				
		{
			get 
			{ 
				if ( Active )
					Update();
				StringBuilder sb = new StringBuilder();
				sb.Append( "Online: " );
				sb.Append( Online.ToString() );
				if ( Online )
				{
					sb.Append( "EmulatedOnline: " );
					sb.Append( EmulatedOnline.ToString() );
				}
				sb.Append( "\nSave Time: " );
				sb.Append( mSaveTime.ToLongDateString() );
				return sb.ToString(); 
			}
		}
		public bool		Active				{ get { return this == FProfileManager.ActiveProfile; } }
		public bool		IsDefault			{ get { return mName == FProfileManager.sDefaultProfileName; } }
		public bool		IsDeletable			{ get { return !Active && !IsDefault; } }
		public bool 	Empty				{ get { return mSaveTime == System.DateTime.MinValue; } }
        public override string ToString()
        {
            return "Profile '" + mName + "': LocalFilename='" + mLocalFilename + "', MetaFilename='" + mMetaFilename +
                   "', SaveTime=" + mSaveTime;
        }

		/// <summary>
		/// Stamps the current time only while player data is loaded; otherwise the stored time
		/// stays as it was.
		/// </summary>
		public void Update()
		{
			if ( FApp.PlayerData != null )
				mSaveTime = System.DateTime.Now;
		}

		/// <summary>
		/// Builds a profile from a saved Profile element, filling in values that older files lack.
		/// If the file names are missing it falls back to the older Filename child. If no
		/// MetaFilename is given, it derives one from the data file name, so "PlayerData_B.xml"
		/// becomes "PlayerMeta_B.xml". An unparsable SaveTime makes XmlConvert throw, which Init's
		/// catch handles.
		/// </summary>
		public static Profile Create( XmlElement profileXml )
		{
			string name				= profileXml.GetAttribute( "Name" );
			string localFilename 	= profileXml.GetChildValue( "LocalFilename", string.Empty );
			string metaFilename  	= profileXml.GetChildValue( "MetaFilename",  string.Empty );
			// Older format files used 'Filename'
			if ( localFilename == string.Empty )
				localFilename = profileXml.GetChildValue( "Filename", string.Empty );
			if ( metaFilename == string.Empty )
				metaFilename = localFilename.Replace( "Data", "Meta" );
			XmlElement onlineXml 	= profileXml.GetChild( "Online" );
			XmlElement offlineXml 	= profileXml.GetChild( "Offline" );
			bool online 			= false;
			bool emulatedOnline 	= false;
			// The presence of an Online child marks the profile online; without Steam, an online
			// profile is always treated as emulated.
			if ( onlineXml != null )
			{
				online = true;
				emulatedOnline = onlineXml.GetAttrib( "Emulate", false );
				if ( !FConfig.UseSteam && !emulatedOnline )
					emulatedOnline = true;
			}
			Profile p = new Profile( name, online, emulatedOnline, localFilename, metaFilename ) { mOnline = online, mEmulatedOnline = emulatedOnline, mSaveTime = XmlConvert.ToDateTime( profileXml.GetChildValue( "SaveTime", string.Empty ), XmlDateTimeSerializationMode.Local ) };
			return p;
		}
		public XmlElement ToXmlElement( XmlDocument doc )
		{
			XmlElement profileXml = doc.CreateElement( "Profile" );
			profileXml.AddAttribute( "Name", mName );
			if ( Online )
				profileXml.AddChild( "Online", string.Empty, "Emulate", mEmulatedOnline );
			else
				profileXml.AddChild( "Offline", string.Empty );
			// Records the time of this write as the profile's SaveTime.
			profileXml.AddChild( "SaveTime", XmlConvert.ToString( System.DateTime.Now, XmlDateTimeSerializationMode.Local ) );
			profileXml.AddChild( "LocalFilename", mLocalFilename );
			profileXml.AddChild( "MetaFilename", mMetaFilename );
			return profileXml;
		}

		/// <summary>
		/// Deletes both save files, except for the Default profile, whose data is kept.
		/// </summary>
		public void CleanUp()
		{
			if ( !IsDefault )
			{
				// Cleanup the files
				FSaveFile save = new FSaveFile( mLocalFilename, true, true, false, true, true );
				save.Delete();
				save = new FSaveFile( mMetaFilename, true, true, false, true, true );
				save.Delete();
			}
		}
	}


	// ====================================================================================================================
	// Static Properties
	// ====================================================================================================================

	// Profiles Dictionary
	// ----------------------------------------------------------------
	public static Dictionary< string, Profile > Profiles
	{
		get	{ return sProfiles; }
	}

	/// <summary>
	/// Returns Default first and then the other profiles in culture-sensitive name order, so keys
	/// {"B", "Default", "A"} give Default, A, B.
	/// </summary>
	public static List< Profile > ProfilesSorted
	{
		get 
		{ 
			List< string > sortedKeys = new List< string >( sProfiles.Keys );
			sortedKeys.Sort( delegate( string a, string b ) 
					 {
						if ( a == sDefaultProfileName )
						    return -1;
						else if ( b == sDefaultProfileName )
						    return 1;
						else
						    return a.CompareTo( b );
					 } );
			List< Profile > sortedProfiles = new List< Profile >( sProfiles.Count );
			foreach ( string key in sortedKeys )
				sortedProfiles.Add( sProfiles[ key ] );
			return sortedProfiles;
		} 
	}

	// Current Active Profile
	// ----------------------------------------------------------------
	public static Profile ActiveProfile
	{
		// Throws if Init has not yet set a known active name.
		get { return sProfiles[ sActiveProfileName ]; }
		// Ignores profiles not in the registry and re-selecting the current one. The outgoing
		// profile's save time is stamped before the switch, and the new choice is saved. When
		// player data is loaded, it is reset and reloaded from the new profile.
		// HighestBuildNumberSeen is carried over from the old data, and the active-changed event
		// fires only in this branch.
		set 
		{
			if ( sProfiles.ContainsKey( value.Name ) && value.Name != sActiveProfileName )
			{
				sProfiles[ sActiveProfileName ].Update();
				sActiveProfileName = value.Name;
				Save();
				if ( FApp.PlayerData != null )
				{
					int highBuild = FApp.PlayerData.HighestBuildNumberSeen;
					FApp.ResetUpgradeableData();
					FApp.ReloadPlayerData();
					FApp.PlayerData.HighestBuildNumberSeen = highBuild;
					FApp.PlayerData.Save();
					if ( mActiveChanged != null )
						mActiveChanged();
				}
			}
		}		
	}

	public static bool HasProfile( string profileName )
	{
		return sProfiles.ContainsKey( profileName );
	}
	/// <summary>
	/// Returns false when no profile has this name; otherwise it switches through the ActiveProfile
	/// setter.
	/// </summary>
	public static bool SetActive( string profileName )
	{
		if ( sProfiles.ContainsKey( profileName ) && sProfiles[ profileName ] != null )
		{
			FProfileManager.ActiveProfile = sProfiles[ profileName ];
			return true;
		}
		return false;
	}

	// ====================================================================================================================
	// Static Functions
	// ====================================================================================================================

	public static void Init()
	{
		sSaveFile = new FSaveFile( sProfilesFilename, true, true, true, true, true );
		sSaveFile.Load();
		string profileXmlText = sSaveFile.DataAsUTF8String;
		// Make sure we load *something*
		if ( profileXmlText == null )
		{
			// With no saved file, Default is created, then Online is added and made active; both
			// AddProfile and SetActive rewrite the profiles file.
			PopulateDefault();
			// Add an online profile that's not populated, we'll just let it use the default behavior when it's selected
			// at some point, so that we can have a player load an offline profile, but play online later.
			AddProfile( sOnlineProfileName, true, false );
            SetActive(sOnlineProfileName);
		}
		else
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				// Malformed XML, duplicate profile names or a bad SaveTime all throw into the
				// catch below, which keeps or recreates Default and makes it active.
				doc.LoadXml( profileXmlText );
				XmlElement root = doc.DocumentElement;
				if ( root == null )
    				return;
				Load( root );
			}
			catch ( System.Exception )
			{
				if ( !sProfiles.ContainsKey( sDefaultProfileName ) )
					PopulateDefault();
				else
					sActiveProfileName = sDefaultProfileName;
			}
		}
	}

	/// <summary>
	/// A null name picks the first single letter not yet used, starting at 'A'; with A and B taken,
	/// it picks C. An existing name returns without saving or raising the list-changed event.
	/// </summary>
	public static void AddProfile( string name, bool online, bool emulatedOnline )
	{
		if ( name == null )
		{
			// Pick a name that's not taken already
			int nextLetter = (int)'A';
			do 
			{
				name = ((char)nextLetter++).ToString();
			} while ( sProfiles.ContainsKey( name ) );
		}

		if ( sProfiles.ContainsKey( name ) )
		{
			return;
		}
		Profile p = new Profile( name, online, emulatedOnline );
		sProfiles.Add( name, p );

		Save();
		if ( mProfileListChanged != null )
			mProfileListChanged();
	}

	/// <summary>
	/// Removes the profile from the registry, deletes its files through CleanUp, then saves and
	/// notifies; an unknown name does nothing.
	/// </summary>
	public static void DeleteProfile( string name )
	{
		Profile p;
		if ( sProfiles.TryGetValue( name, out p ) )
		{
			sProfiles.Remove( name );
			p.CleanUp();
			Save();
			if ( mProfileListChanged != null )
				mProfileListChanged();
		}
	}

	/// <summary>
	/// Rewrites the whole profiles file: a Profiles root with an Active attribute holding the
	/// active name, and one Profile child per entry.
	/// </summary>
	protected static void Save()
	{
		XmlElement root = FCoreUtil.CreateXmlDoc( "Profiles", "Active", sActiveProfileName );
		foreach ( KeyValuePair< string, Profile > kvp in sProfiles )
		{
			root.AppendChild( kvp.Value.ToXmlElement( root.OwnerDocument ) );
		}
		sSaveFile.Save( root );
	}

	protected static void Load( XmlElement root ) // load this form the buffer
	{
		Profile p;
		XmlNodeList profilesXml = root.SelectNodes( "Profile" );
		foreach ( XmlNode profileXml in profilesXml )
		{
			p = Profile.Create( (XmlElement)profileXml );
			// Dictionary.Add throws on a repeated name, which ends loading in Init's catch.
			sProfiles.Add( p.Name, p );
		}

		string activeProfile = root.GetAttribute( "Active" );
		// An Active name that matches no loaded profile falls back to Default.
		if ( sProfiles.ContainsKey( activeProfile ) )
			sActiveProfileName = activeProfile;
		else
			sActiveProfileName = sDefaultProfileName;
	}

	protected static void PopulateDefault()
	{
		// Default uses the unsuffixed PlayerData.xml and PlayerMeta.xml files and is online and
		// not emulated.
		Profile p = new Profile( sDefaultProfileName, true, false, "PlayerData.xml", "PlayerMeta.xml" );
		p.Update(); // Make sure the save time is updated
		sProfiles.Add( sDefaultProfileName, p );
		sActiveProfileName = sDefaultProfileName;
	}
}
