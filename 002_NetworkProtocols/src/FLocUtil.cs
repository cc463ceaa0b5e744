/*
 * Extension methods that turn game data objects into display text. Each builds a localization key
 * from the object's name and looks it up through FLoc. The LockedDetails pair explains why a level
 * is locked. The set version picks a level matching the difficulty and calls the level version.
 * The level version reads that level's requirements and chooses a formatted message. SearchDetails
 * returns card details with brace and angle-bracket tokens removed.
 */
using System.Text.RegularExpressions;

public static class FLocUtil
{

   public static string VisibleName( this TangoMeta.FMetaProtoLevelGroup lGroup )
   {
      // Group keys use the "LevelGroup." prefix; level set keys below use the bare set name.
      return FLoc.GetString( "LevelGroup." + lGroup.Name + ".VisibleName");
   }

   public static bool IsFTUE( this TangoMeta.FMetaProtoLevelGroup lGroup )
   {
      // Whether a group is the tutorial campaign depends only on its name matching exactly.
      return ( lGroup.Name == "FTUECampaign" );
   }

   public static string Details( this TangoMeta.FMetaProtoLevelGroup lGroup )
   {
      return FLoc.GetString( "LevelGroup." + lGroup.Name + ".Details");
   }

   public static string VisibleName( this TangoMeta.FMetaProtoLevelSet lSet )
   {
      return FLoc.GetString( lSet.Name + ".VisibleName");
   }

   public static string Details( this TangoMeta.FMetaProtoLevelSet lSet )
   {
      return FLoc.GetString( lSet.Name + ".Details");
   }

   /// <summary>
   /// Returns the first non-empty message among the set's levels, in the order Levels.Values yields
   /// them. Levels whose difficulty differs are skipped unless difficulty is null or empty, in
   /// which case every level is tried. If none gives a message, it returns empty.
   /// </summary>
   public static string LockedDetails( this TangoMeta.FMetaProtoLevelSet metaProtoLevelSet, string difficulty )
   {
      string lockedDetails = string.Empty;

      foreach( var metaProtoLevel in metaProtoLevelSet.Levels.Values )
      {
         if( !string.IsNullOrEmpty( difficulty ) && metaProtoLevel.Difficulty != difficulty ) { continue; }

         lockedDetails = LockedDetails( metaProtoLevel, difficulty );
         if( !string.IsNullOrEmpty( lockedDetails ) ) { return lockedDetails; }
      }

      return lockedDetails;
   }

   public static string VisibleName( this TangoMeta.FMetaProtoLevel level )
   {
      // If the full map name has no entry and it starts with "Map", the lookup is retried without
      // that prefix. For example, "MapForest" falls back to "Forest.VisibleName".
      string mapName = FLoc.GetString( level.MapName + ".VisibleName", true );
      if( string.IsNullOrEmpty( mapName ) && level.MapName.StartsWith( "Map" ) )
      {
         mapName = FLoc.GetString( level.MapName.Remove( 0, "Map".Length) + ".VisibleName" );
      }
      return mapName;
   }

   public static string Details( this TangoMeta.FMetaProtoLevel level )
   {
      return FLoc.GetString( level.MapName + ".Details");
   }

   public static string LockedDetails( this TangoMeta.FMetaProtoLevel metaProtoLevel, string difficulty )
   {
      // Required levels cannot be resolved without the level definition manager, so no message is
      // given.
      if( null == TangoMeta.FMeta.LevelDefManager ){ return string.Empty; }

      string result = string.Empty;

      TangoMeta.FMetaRequirementPlayerLevel playerLevel = null;
      TangoMeta.FMetaRequirementMapComplete mapComplete = null;
      TangoMeta.FMetaProtoLevel requiredlevel = null;

      // Keeps the first player-level requirement. For map completion, the challenge name takes
      // precedence over the campaign name. Once a required level is resolved, mapComplete is no
      // longer reassigned, so it stays the requirement that produced that level.
      for( int i = 0; i < metaProtoLevel.Requirements.Count; i++ )
      {
         if( null == playerLevel ){ playerLevel = metaProtoLevel.Requirements[i] as TangoMeta.FMetaRequirementPlayerLevel; }
         
         // if requirement is FractalMapCompleteRequirement, find the map requirement
         if( null == requiredlevel )
         {
            mapComplete = metaProtoLevel.Requirements[i] as TangoMeta.FMetaRequirementMapComplete;
            if( null != mapComplete )
            {
               if( !string.IsNullOrEmpty( mapComplete.ChallengeName ) )
               {
                  requiredlevel = TangoMeta.FMeta.LevelDefManager.GetChallengeLevel( mapComplete.ChallengeName, mapComplete.LevelName, mapComplete.Difficulty );
               }
               else if( !string.IsNullOrEmpty( mapComplete.CampaignName ) )
               {
                  requiredlevel = TangoMeta.FMeta.LevelDefManager.GetCampaignLevel( mapComplete.CampaignName, mapComplete.LevelName, mapComplete.Difficulty );
               }
            }
         }
      }

      // A player-level requirement and a resolved map requirement give the combined message.
      // Either one alone gives its own message. When the required map's difficulty differs from
      // the one asked about, that difficulty's localized name is added.
      if( null != playerLevel && null != requiredlevel && null != mapComplete )
      {
         if( mapComplete.Difficulty != difficulty )
         {
            result = FLoc.Format( "Map.Locked.PlayerLevelMapComplete.Difficulty", playerLevel.Value, requiredlevel.VisibleName(), FLoc.GetString( "Difficulty.VisibleName." + mapComplete.Difficulty ) );
         }
         else
         {
            result = FLoc.Format( "Map.Locked.PlayerLevelMapComplete", playerLevel.Value, requiredlevel.VisibleName() );
         }
      }
      else if( null != playerLevel )
      {
         result = FLoc.Format( "Map.Locked.PlayerLevel", playerLevel.Value );
      }
      else if( null != requiredlevel && null != mapComplete )
      {
         if( mapComplete.Difficulty != difficulty )
         {
            result = FLoc.Format( "Map.Locked.MapComplete.Difficulty", requiredlevel.VisibleName(), FLoc.GetString( "Difficulty.VisibleName." + mapComplete.Difficulty ) );
         }
         else
         {
            result = FLoc.Format( "Map.Locked.MapComplete", requiredlevel.VisibleName() );
         }
      }

      return result;
   }

   public static string VisibleName( this TangoSim.FSimProtoCardRarity r )
   {
      return FLoc.GetString( "Rarity.VisibleName." + r.Name);
   }

   public static string VisibleName( this TangoSim.FSimProtoCard r )
   {
      return FLoc.GetString( "ProtoCard.VisibleName." + r.Name );
   }

   public static string VisibleName( this TangoSim.FSimFaction r )
   {
      return FLoc.GetString( "Faction.VisibleName." + r.Name);
   }

   public static string Details( this TangoSim.FSimFaction r )
   {
      return FLoc.GetString( "Faction.Details." + r.Name);
   }

   public static string ShortDescription( this TangoSim.FSimFaction r )
   {
      return FLoc.GetString( "Faction.ShortDescription." + r.Name);
   }

   public static string Details( this TangoSim.FSimProtoCard r )
   {
      return FLoc.GetString( "ProtoCard.Details." + r.Name);
   }

   /// <summary>
   /// Each pattern removes a non-empty run enclosed in braces or angle brackets, including the
   /// enclosing characters.
   /// </summary>
   public static readonly Regex BraceRegex = new Regex( @"\{([^\}]+)\}" );
   public static readonly Regex MarkupRegex = new Regex( @"\<([^\>]+)\>" );
   /// <summary>
   /// For example, "Deal {0} damage &lt;b&gt;now&lt;/b&gt;" becomes "Deal  damage now", leaving a
   /// double space where the token was.
   /// </summary>
   public static string SearchDetails( this TangoSim.FSimProtoCard r )
   {
      string detailsString = FLoc.GetString( "ProtoCard.Details." + r.Name);

      // strip bracket things out, always...
      detailsString = BraceRegex.Replace( detailsString, string.Empty );

      // strip <Key> things out, always...
      detailsString = MarkupRegex.Replace( detailsString, string.Empty );

      return detailsString;
   }

   public static string VisibleName( this FGameVariableMap map )
   {
      string visibleName;

      // An explicit localization key on the map takes precedence over the key built from its map
      // name; a null key falls back, but an empty one does not.
      if( null != map.VisibleNameString )
      {
         visibleName = FLoc.GetString( map.VisibleNameString );
      }
      else
      {
         visibleName = FLoc.GetString( map.MapName + ".VisibleName" );
      }

      return visibleName;
   }

   public static string Details( this FGameVariableMap map )
   {
      string details;

      if( null != map.DetailsString )
      {
         details = FLoc.GetString( map.DetailsString );
      }
      else
      {
         details = FLoc.GetString( map.MapName + ".Details" );
      }

      return details;
   }

}
