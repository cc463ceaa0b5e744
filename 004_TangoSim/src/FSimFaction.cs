/*
 * Holds one faction's definition read from an XML element: display text, art file names, poster
 * and colour settings, and a set of integer tag ids. Init must run before LoadXml, because LoadXml
 * passes most properties' current values as their attribute fallbacks, so Init's values serve as
 * the defaults. LoadXml registers the faction's name as a new base tag, puts it and the shared
 * all-tag in the set, then applies child Tag elements that add or remove tags. IsTag queries that
 * set, and DeepCopy gives an independent duplicate.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TangoSim
{
  public class FSimFaction
  {
    public String Name { get; protected set; }
    public int DBID { get; protected set; }
    public int BaseTagID { get; protected set; }
    /// <summary>
    /// Returns the live set rather than a copy, so callers can change the faction's tags through
    /// it.
    /// </summary>
    public HashSet<int> Tags { get { return mTags; } }
    public String CardRoot { get; protected set; }
    public FixVector2 CardNameOffset { get; protected set; }
    public FixVector2 CardIconOffset { get; protected set; }
    public bool Neutral { get; protected set; }
    public String Color { get; protected set; }
    public int UIFactionID { get; protected set; }
    public String DefaultAvatar { get; protected set; }
    public String PackArt { get; protected set; }
    public String DeckArt { get; protected set; }
    public String Emblem { get; protected set; }
    public String PlayerFeatureLockName { get; protected set; }

    public String PosterName { get; protected set; }
    public FPoint2 PosterSize { get; protected set; }
    public String PosterTitleBackgroundColor { get; protected set; }
    public String ProgressColor { get; protected set; }
    public String ProgressColorLight { get; protected set; }
    public float PosterOrder { get; protected set; }
    public bool ShowInCollection { get; protected set; }
    public String LogName { get; protected set; }


    protected HashSet<int> mTags = new HashSet<int>();

    public FSimFaction()
    {
    }

    /// <summary>
    /// The constructor leaves strings null and numbers zero; this assigns the real defaults and
    /// clears the tags, so an instance can be reset and loaded again.
    /// </summary>
    public void Init()
    {
      Name = "";
      DBID = 0;
      BaseTagID = -1;
      mTags.Clear();
      CardRoot = "Building";
      CardNameOffset = FixVector2.zero;
      CardIconOffset = FixVector2.zero;
      Neutral = false;
      Color = "";
      UIFactionID = 0;
      DefaultAvatar = "";
      PackArt= "";
      DeckArt = "";
      Emblem = "";
      PlayerFeatureLockName = "";
      PosterName = "";
      PosterSize = FPoint2.zero;
      PosterTitleBackgroundColor = "000000";
      ProgressColor = "000000";
      ProgressColorLight = String.Empty;
      PosterOrder = 10;
      ShowInCollection = true;
      LogName = "unknown";
    }

    /// <summary>
    /// Properties are copied by assignment, but the tags go into the copy's own new set, so later
    /// tag changes on either object don't affect the other.
    /// </summary>
    public FSimFaction DeepCopy()
    {
      FSimFaction copy = new FSimFaction();
      copy.Name = Name;
      copy.DBID = DBID;
      copy.BaseTagID = BaseTagID;
      foreach ( var tag in mTags ) copy.mTags.Add( tag );
      copy.CardRoot = CardRoot;
      copy.CardNameOffset = CardNameOffset;
      copy.CardIconOffset = CardIconOffset;
      copy.Neutral = Neutral;
      copy.Color = Color;
      copy.UIFactionID = UIFactionID;
      copy.DefaultAvatar = DefaultAvatar;
      copy.PackArt = PackArt;
      copy.DeckArt = DeckArt;
      copy.Emblem = Emblem;
      copy.PlayerFeatureLockName = PlayerFeatureLockName;
      copy.PosterName = PosterName;
      copy.PosterSize = PosterSize;
      copy.PosterTitleBackgroundColor = PosterTitleBackgroundColor;
      copy.ProgressColor = ProgressColor;
      copy.ProgressColorLight = ProgressColorLight;
      copy.PosterOrder = PosterOrder;
      copy.ShowInCollection = ShowInCollection;
      copy.LogName = LogName;
      return copy;
    }

    /// <summary>
    /// Returns false when the name is already a tag, after Name and DBID have been overwritten but
    /// before anything else is read; otherwise it returns true.
    /// </summary>
    public bool LoadXml( XmlElement root )
    {
      Name = root.GetAttrib( "Name", Name );
      DBID = root.GetAttrib( "DBID", DBID );

      // The name doubles as the base tag, so any non-negative id from GetTagID counts as a
      // duplicate and the load is refused.
      if ( FSimTagManager.GetTagID( Name ) >= 0 )
      {
        FSim.Error( "FSimProtoGear::LoadXml: Error, BaseTag of '" + Name + "' is already defined." );
        return false;
      }
      BaseTagID = FSimTagManager.GetOrCreateTagID( Name );
      mTags.Add( BaseTagID );
      // Every loaded faction carries the all-tag, so a query for AllTagID matches it unless a Tag
      // child removes it.
      mTags.Add( FSimTagManager.AllTagID );

      CardRoot = root.GetAttrib( "CardRoot", CardRoot );
      CardNameOffset = root.GetAttrib( "CardNameOffset", CardNameOffset );
      CardIconOffset = root.GetAttrib( "CardIconOffset", CardIconOffset );
      Neutral = root.GetAttrib( "Neutral", Neutral );
      Color = root.GetAttrib( "Color", Color );
      UIFactionID = root.GetAttrib( "UIFactionID", UIFactionID );

      // Image names get ".png" appended when it is not already the ending: "knight" becomes
      // "knight.png", while "knight.png" and an empty value are left as they are.
      DefaultAvatar = root.GetAttrib( "DefaultAvatar", DefaultAvatar );
      if ( !string.IsNullOrEmpty( DefaultAvatar ) && !DefaultAvatar.EndsWith( ".png" ) )
      {
        DefaultAvatar += ".png";
      }

      PackArt = root.GetAttrib("PackArt", PackArt);
      if (!string.IsNullOrEmpty(PackArt) && !PackArt.EndsWith(".png"))
      {
        PackArt += ".png";
      }

      DeckArt = root.GetAttrib("DeckArt", DeckArt);
      if (!string.IsNullOrEmpty(DeckArt) && !DeckArt.EndsWith(".png"))
      {
        DeckArt += ".png";
      }

      Emblem = root.GetAttrib("Emblem", Emblem);
      if (!string.IsNullOrEmpty(Emblem) && !Emblem.EndsWith(".png"))
      {
        Emblem += ".png";
      }

      PlayerFeatureLockName = root.GetAttrib( "PlayerFeatureLockName", PlayerFeatureLockName );

      // The fallback here is string.Empty, not the current value, and the test uses Contains, so
      // "art.png.old" is kept as is while "art" becomes "art.png".
      PosterName = root.GetAttrib("Poster", string.Empty);
      if ( !string.IsNullOrEmpty( PosterName ) && !PosterName.Contains( ".png" ) )
        PosterName += ".png";

      // With no PosterSize attribute this becomes FPoint2.invalid instead of Init's FPoint2.zero.
      PosterSize = root.GetAttrib( "PosterSize", FPoint2.invalid );
      PosterTitleBackgroundColor = root.GetAttrib("PosterTitleBackgroundColor", PosterTitleBackgroundColor);
      ProgressColor = root.GetAttrib( "ProgressColor", ProgressColor );
      ProgressColorLight = root.GetAttrib( "ProgressColorLight", ProgressColorLight );
      PosterOrder = root.GetAttrib("PosterOrder", PosterOrder);
      ShowInCollection = root.GetAttrib("ShowInCollection", ShowInCollection);
      LogName = root.GetAttrib( "LogName", LogName );

      // Tag children are applied after the base tag and the all-tag, in document order, so a
      // Remove can drop either of those, and a later entry for the same name overrides an earlier
      // one.
      foreach( XmlNode node in root.ChildNodes )
      {
        if ( node.NodeType == XmlNodeType.Element )
        {
          XmlElement el = node as XmlElement;
          if ( node.Name == "Tag" )
          {
            ParseTagNode( el );
          }
        }
      }
      return true;
    }
      
    /// <summary>
    /// The name is resolved with GetOrCreateTagID even for a Remove, so removing an unknown name
    /// still registers it with the tag manager.
    /// </summary>
    protected void ParseTagNode( XmlElement root )
    {
      String tagName = root.GetAttrib( "Name", "" );
      int tagID = FSimTagManager.GetOrCreateTagID( tagName );
      bool remove = root.GetAttrib( "Remove", false );
      if ( remove )
      {
        mTags.Remove( tagID );
      }
      else
      {
        mTags.Add( tagID );
      }
    }

    public bool IsTag( int id )
    {
      return mTags.Contains( id );
    }

    /// <summary>
    /// Uses GetTagID rather than GetOrCreateTagID, so a query never registers a new tag.
    /// </summary>
    public bool IsTag( String tag )
    {
      int id = FSimTagManager.GetTagID( tag );
      return IsTag( id );
    }
  }
}
