/*
 * Keeps a static registry of loaded factions, reachable by load order, by name and by DBID.
 * LoadXml fills it and is the callback that mDataFiles is built with; AddFactions hands a file to
 * that list and logs how much the index list grew during the call. Lookups return null or -1 when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace TangoSim
{
  public class FSimFactionManager
  {
    public static int NumberFactions { get { return mFactionsByIndex.Count; } }

    public static bool AddFactions( String filename )
    {
      int startCount = mFactionsByIndex.Count;
      mDataFiles.AddCanonicalFile( filename );
      FSim.LogFile( "FSimFactionManager::AddFactions: Complete, loaded " + ( mFactionsByIndex.Count - startCount ) + " ProtoCards from '" + filename + "'." );
      return true;
    }

    /// <summary>
    /// Each Faction element gets a new instance with Init run on it. A failed load is reported
    /// under the index it would have taken and is added to none of the maps. Other nodes are
    /// ignored, and the method returns true even if some factions fail.
    /// </summary>
    public static bool LoadXml( XmlElement root )
    {
      foreach( XmlNode node in root.ChildNodes )
      {
        if ( node.NodeType == XmlNodeType.Element )
        {
          XmlElement el = node as XmlElement;
          if ( el.Name == "Faction" )
          {
            FSimFaction faction = new FSimFaction();
            faction.Init();
            bool loadOK = faction.LoadXml( el );
            if ( !loadOK )
            {
              FSim.Error( "FSimFactionManager::LoadXml: Error, LoadXml failed on Faction Index=" + mFactionsByIndex.Count + "." );
              continue;
            }
            // When a DBID repeats, the first faction keeps the DBID entry, while the later one
            // still goes into the index list and the name map.
            if ( !mFactionsByDBID.ContainsKey( faction.DBID ) )
              mFactionsByDBID.Add( faction.DBID, faction );

            mFactionsByIndex.Add( faction );
            mFactionDictionary.Add( faction.Name, faction );
          }
        }
      }
      return true;
    }

    public static int GetFactionDBID( String name )
    {
      if ( name == null ) return -1;
      FSimFaction faction;
      if ( mFactionDictionary.TryGetValue( name, out faction ) )
      {
        return faction.DBID;
      }
      return -1;
    }

    public static FSimFaction GetFaction( String name )
    {
      if ( name == null ) return null;
      FSimFaction faction;
      if ( mFactionDictionary.TryGetValue( name, out faction ) )
      {
        return faction;
      }
      return null;
    }

    public static FSimFaction GetFactionByIndex( int index )
    {
      if ( index >= 0 && index < mFactionsByIndex.Count )
      {
        return mFactionsByIndex[index];
      }
      return null;
    }

    /// <summary>
    /// Builds a new list in load order on each call, so changing it leaves the registry as it is.
    /// </summary>
    public static List<FSimFaction> GetNonNeutralFactions()
    {
      return mFactionsByIndex.Where( x => !x.Neutral ).ToList();
    }

    public static FSimFaction GetFactionByDBID( int dbid )
    {
      FSimFaction faction;
      mFactionsByDBID.TryGetValue( dbid, out faction );
      return faction;
    }

    public static FSimDataFileList GetDataFiles()
    {
      return mDataFiles;
    }

    /// <summary>
    /// mDataFiles and FSimTagManager are left untouched, so a faction whose name is still a known
    /// tag is refused if it is loaded again.
    /// </summary>
    public static void Clear()
    {
      mFactionsByIndex.Clear();
      mFactionDictionary.Clear();
      mFactionsByDBID.Clear();
    }

    protected static List<FSimFaction> mFactionsByIndex = new List<FSimFaction>();
    protected static Dictionary<String, FSimFaction> mFactionDictionary = new Dictionary<string, FSimFaction>();
    public static Dictionary<int, FSimFaction> mFactionsByDBID = new Dictionary<int, FSimFaction>();
    protected static FSimDataFileList mDataFiles = new FSimDataFileList( "FSimFactionManager", LoadXml );
  }
}
