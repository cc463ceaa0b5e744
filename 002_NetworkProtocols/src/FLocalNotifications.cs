/*
 * Builds and schedules device-local notifications from the player's timers, and reports
 * notification activity to analytics. ScheduleLocalNotifications clears a shared pending list,
 * then adds entries from several sources: reward chest cooldowns, punch card chests, crafting
 * stations, unopened packs, timed quests, quests with no progress, and a low-level reminder. It
 * then hands each entry to FNotification. The other public methods query the Android activity
 * through the Java bridge, to learn whether the app was opened from a notification and whether
 * notifications are enabled. CancelAll clears native notifications and logs a cancel fact for each
 * configured notification.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoMeta;

public static class FLocalNotifications
{
   // These are hard-coded, "reserved" IDs for local notifications.
   public const int cReservedID1 = 1;
   public const int cReservedID2 = 2;
   public const int cReservedID3 = 3;
   public const int cReservedID4 = 4;

   // Added to match the iOS implementation because Local Notifications
   // are not added to native code, as soon as they're requested.  This was added to
   // make that (iOS) behavior the same as Android.
   private static List<FLocalNotifInfo> mNotifsToSchedule;

   // ----------------------------------------------
   // - Constuctor (Static version)                -
   // ----------------------------------------------
   static FLocalNotifications()
   {
      // Created once, so ScheduleLocalNotifications can clear and refill the same list on every
      // call.
      mNotifsToSchedule = new List<FLocalNotifInfo>();
   }

   // ----------------------------------------------
   // - Private methods.                           -
   // ----------------------------------------------
   private static void Schedule( FLocalNotifInfo info, int badgeNumber )
   {
      // The native notification gets the message, the delay and the DBID. The fire time is
      // computed in UTC only for the analytics fact.
      FCoreUtil.Log( "FLocalNotifications.Schedule() - called." );
      
      FNotification.Create( info.Message, info.SecondsFromNow, info.DBID );
      DateTime timeNow = DateTime.UtcNow;
      DateTime timeLocalNotifFires = timeNow.AddSeconds( info.SecondsFromNow );

      AnalyticsHelper.CreateAndSendAnalyticsFactTangoLocalNotifScheduled( FApp.MetaManager, info.DBID, timeLocalNotifFires );
   }

   // ----------------------------------------------
   // - Public methods.                            -
   // ----------------------------------------------
   public static void LogAppDidBecomeActive()
   {
      // attempt to check to see if we got open from local notif or not
      int notifDBID = -1;	
      // -1 stays the result when the app was not opened from a notification, or when any Java
      // bridge call throws.
      try
      {
         AndroidJavaClass upc = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
         AndroidJavaObject activity = upc.GetStatic<AndroidJavaObject>( "currentActivity" );
         notifDBID = activity.Call<int>( "GetPressedLocalNotifDBID" );
         // Resetting after reading keeps one tap from being reported again on the next activation.
         activity.Call( "ResetPressedLocalNotifDBID" );
      } 
      catch 
      {
         notifDBID = -1;
      }

      // attempt to check if notifications are enabled or not
      bool bAreNotificationsEnabled = FLocalNotifications.AreNotificationsEnabled();

      AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientAppOpened( FApp.MetaManager, notifDBID, bAreNotificationsEnabled );
   }

   public static bool AreNotificationsEnabled()
   {
      bool bRetVal = false;
      // Any exception from the Java bridge yields false, so scheduling below stops on devices
      // where this query fails.
      try
      {
         AndroidJavaClass upc = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
         AndroidJavaObject activity = upc.GetStatic<AndroidJavaObject>( "currentActivity" );
         bRetVal = activity.Call<bool>( "AreNotificationsEnabled" );
      } 
      catch 
      {
         bRetVal = false;
      }
      return bRetVal;
   }

   /// <summary>
   /// Every native notification is cleared first. Then a cancel fact is sent for every notification
   /// prototype known to the manager, whether or not it was scheduled.
   /// </summary>
   public static void CancelAll()
   { 
      FNotification.ClearAll();

      LogCancelLocalNotifAnalytics();
   }

   private static void LogCancelLocalNotifAnalytics()
   {      
      FNotifManager notifMgr = TangoMeta.FMeta.NotifManager;
      if( null == notifMgr ) { return; }

      // go through all local notifs and update stats
      List<FProtoLocalNotif> localNotifs = notifMgr.LocalNotifs;
      if( null == localNotifs ) { return; }

      int count = localNotifs.Count;
      for( int i = 0; i < count; i++ )
      {
         AnalyticsHelper.CreateAndSendAnalyticsFactTangoLocalNotifCancelled( FApp.MetaManager, localNotifs[i].DBID );
      }
   }
   

   // ----------------------------------------------
   // - CoreUtil methods.                          -
   // ----------------------------------------------
   public static void RegisterForNotifications( bool registerForRemote = true )
   {
   }

   /// <summary>
   /// Rebuilds the pending list from current player state on each call. It returns early without
   /// player meta, without player data, when the player disallows local notifications, or when the
   /// device reports notifications off. The count is reported to analytics before each entry is
   /// scheduled.
   /// </summary>
   public static void ScheduleLocalNotifications()
   {
      mNotifsToSchedule.Clear();

      DateTime timeNow = DateTime.UtcNow;
      FPlayerMeta playerMeta = FApp.PlayerMeta;

      if( playerMeta == null )
      {
         FCoreUtil.Log( "FLocalNotifications.ScheduleLocalNotifications() - FPlayerMeta is NULL." );
         return;
      }
      if( FApp.PlayerData == null ) 
      {
         FCoreUtil.Log( "FLocalNotifications.ScheduleLocalNotifications() - FPlayerData is NULL." );
         return;
      }
      if( FApp.PlayerData.AllowLocalNotif == false ) { return; }

      // if notifications are not enabled, then don't do anything
      bool bAreNotificationsEnabled = AreNotificationsEnabled();

      if( bAreNotificationsEnabled == false ) { return; }

      // load all available chests
      if( playerMeta.IsPlayerFeatureUnlocked( PlayerFeatures.MealtimeChests ) )
      {
         List<FRewardChest> chests = FMeta.RewardChestManager.RewardChests;
         if( chests != null )
         {
            for( int i = 0; i < chests.Count; i++ )
            {
               bool isAvailableToPlayer = FRewardChest.GetIsAvailable( playerMeta, chests[i].Name );

               if( isAvailableToPlayer == true )
               {
                  DateTime cooldown = playerMeta.GetCooldown( chests[i].Name );
                  // The flag is true once the cooldown time is at or before now. Only chests whose
                  // cooldown lies in the future get a notification, timed for cooldown minus now;
                  // a cooldown 90 minutes away gives 5400 seconds.
                  bool isCoolingDown = cooldown <= timeNow;
                  if( isCoolingDown == false )
                  {
                     // lookup local notification DBID
                     FProtoLocalNotif protoNotif =  TangoMeta.FMeta.NotifManager.GetProtoLocalNotif( chests[i].LocalNotifName );

                     if( protoNotif != null )
                     {
                        mNotifsToSchedule.Add( new FLocalNotifInfo( protoNotif.DBID, (float)( cooldown - timeNow ).TotalSeconds, 
                           FLoc.GetString( protoNotif.TitleLocString ), FLoc.GetString( protoNotif.BodyLocString ) ) );
                     }
                  }
               }
            }
         }
      }

      // do the same thing, but with punch card chests
      if( playerMeta.IsPlayerFeatureUnlocked( PlayerFeatures.PunchCardChests ) )
      {
         List<FPunchCardChest> chests = FMeta.RewardChestManager.PunchCardChests;
         if( chests != null )
         {
            for( int i = 0; i < chests.Count; i++ )
            {
               bool isAvailableToPlayer = FPunchCardChest.GetIsAvailable( playerMeta, chests[i].Name );

               if( isAvailableToPlayer == true )
               {
                  int waitTimeLeftInSeconds = 0;
                  int lastPunchIndex = 0;

                  // Reports whether all punches are done and fills in the remaining wait, which
                  // becomes the notification's delay when punching is unfinished.
                  bool isFinishedPunching = chests[i].DeterminePunchStatus( timeNow, playerMeta, out waitTimeLeftInSeconds, out lastPunchIndex );

                  if( isFinishedPunching == false )
                  {
                     // register local notification
                     FProtoLocalNotif protoNotif =  TangoMeta.FMeta.NotifManager.GetProtoLocalNotif( chests[i].LocalNotifName );
                     if( protoNotif != null )
                     {
                        mNotifsToSchedule.Add( new FLocalNotifInfo( protoNotif.DBID, waitTimeLeftInSeconds,
                           FLoc.GetString( protoNotif.TitleLocString ), FLoc.GetString( protoNotif.BodyLocString ) ) );
                     }
                  }

                  // A finished chest named "PunchCardChest01" whose "PunchCardChest01_1" open
                  // count is still zero, or missing from the stats, gets a 72000-second reminder
                  // instead.
                  if( null != playerMeta.MetaManager && true == isFinishedPunching )
                  {
                     if( chests[i].Name == "PunchCardChest01" )
                     {
                        IPlayerStats stats = playerMeta.MetaManager.GetStatsManager().PlayerStatsReadable;
                        // Local Notification not fired until chest 1 is first opened
                        if( stats != null )
                        {
                           ulong chest1Stats = 0;
                           stats.CardPacksOpened.TryGetValue( "PunchCardChest01_1", out chest1Stats );
                           if( chest1Stats == 0 )
                           {
                              waitTimeLeftInSeconds = 72000;   // 20 hours

                              FProtoLocalNotif protoNotif = FMeta.NotifManager.GetProtoLocalNotif( chests[i].LocalNotifName );
                              if( protoNotif != null )
                              {
                                 mNotifsToSchedule.Add( new FLocalNotifInfo( protoNotif.DBID, waitTimeLeftInSeconds,
                                     FLoc.GetString( protoNotif.TitleLocString ), FLoc.GetString( protoNotif.BodyLocString ) ) );
                              }
                           }
                        }
                     }
                  }
               }
            }
         }
      }

      // do the same for crafting stations
      if( playerMeta.IsPlayerFeatureUnlocked( PlayerFeatures.Crafting ) )
      {
         Dictionary<string, FCraftingStation> crafters = playerMeta.OwnedCraftingStations;
         if( crafters != null )
         {
            foreach( KeyValuePair<string, FCraftingStation> pair in crafters )
            {
               // Update runs first so IsCrafting and EndTime reflect the current time before they
               // are read.
               pair.Value.Update();
            
               if( pair.Value.IsCrafting )
               {
                  // Rounded up so the notification never fires early; 12.3 seconds left becomes
                  // 13.
                  double secondsFromNow = System.Math.Ceiling( ( pair.Value.EndTime - DateTime.UtcNow ).TotalSeconds );
                  
                  // lookup local notification DBID
                  FProtoLocalNotif protoNotif =  TangoMeta.FMeta.NotifManager.GetProtoLocalNotif( pair.Value.ProtoCraftingStation.LocalNotifName );
                  if( protoNotif != null )
                  {
                     mNotifsToSchedule.Add( new FLocalNotifInfo( protoNotif.DBID, 
                        (float)secondsFromNow, FLoc.GetString( protoNotif.TitleLocString ), FLoc.GetString( protoNotif.BodyLocString ) ) );
                  }
               }
            }
         }
      }

      // set up notification for new pack arrival!
      if( playerMeta.Packs != null )
      {
         // Only the first pack that has both a prototype and a notification gets reminders, two of
         // them with the same DBID, at 86400 and 172800 seconds.
         for( int i = 0; i < playerMeta.Packs.Count; i++ )
         {
            var protoPack = TangoMeta.FMetaProtoPackManager.GetProtoPack( playerMeta.Packs[i].DBID );
            if( protoPack == null ) { continue; }

            FProtoLocalNotif protoNotif =  TangoMeta.FMeta.NotifManager.GetProtoLocalNotif( protoPack.UnopenedLocalNotifName );
            if( protoNotif == null ) { continue; }

            mNotifsToSchedule.Add( new FLocalNotifInfo( protoNotif.DBID, 24 * 3600,    /* 1 day */
               FLoc.GetString( protoNotif.TitleLocString ), FLoc.GetString( protoNotif.BodyLocString ) ) );
            mNotifsToSchedule.Add( new FLocalNotifInfo( protoNotif.DBID, 2 * 24 * 3600,    /* 2 days */
               FLoc.GetString( protoNotif.TitleLocString ), FLoc.GetString( protoNotif.BodyLocString ) ) );

            break;   // Just need the first one.
         }
      }

      // do the same thing, but with quest cooldowns
      if( playerMeta.Quests != null )
      {
         // Each active timed quest with time still left gets one notification, timed for when its
         // limit runs out.
         for( int i = 0; i < playerMeta.Quests.Count; ++i )
         {
            FQuest quest = playerMeta.Quests[i];

            if( quest.State != FQuest.States.Active ) { continue; }
         
            FProtoQuest protoQuest = quest.Quest;
            if( protoQuest == null ) { continue; }

            if( string.IsNullOrEmpty( protoQuest.TimedQuestLocalNotifName ) ) { continue; }

            // check to see if we haven't exceeded the time limit
            double questRemainingSeconds = quest.QuestTimeRemaining().TotalSeconds;
            if( questRemainingSeconds <= 0 ) { continue; }	// already done

            // lookup local notification DBID	
            FProtoLocalNotif protoNotif =  TangoMeta.FMeta.NotifManager.GetProtoLocalNotif( protoQuest.TimedQuestLocalNotifName );
            if( protoNotif == null ) { continue; }

            mNotifsToSchedule.Add( new FLocalNotifInfo( protoNotif.DBID, 
               (float)questRemainingSeconds, FLoc.GetString( protoNotif.TitleLocString ), FLoc.GetString( protoNotif.BodyLocString ) ) );
         }
      }

      // do the same thing for quests if the player has a quest without progress
      if( playerMeta.Quests != null )
      {
         // The first active quest with no stored progress gets two reminders, at 259200 and 604800
         // seconds; if the "ZeroProgressQuest" prototype is missing, none is added.
         for( int i = 0; i < playerMeta.Quests.Count; ++i )
         {
            if( playerMeta.Quests[i].State != FQuest.States.Active ) { continue; }

            if( playerMeta.Quests[i].StoredProgress > 0 ) { continue; }
         
            FProtoLocalNotif protoNotif =  TangoMeta.FMeta.NotifManager.GetProtoLocalNotif( "ZeroProgressQuest" );
            if( protoNotif == null ) { continue; }

            mNotifsToSchedule.Add( new FLocalNotifInfo( protoNotif.DBID, 
               3 * 24 * 3600 /* 3 days */, FLoc.GetString( protoNotif.TitleLocString ), FLoc.GetString( protoNotif.BodyLocString ) ) );

            mNotifsToSchedule.Add( new FLocalNotifInfo( protoNotif.DBID, 
               7 * 24 * 3600 /* 7 days */, FLoc.GetString( protoNotif.TitleLocString ), FLoc.GetString( protoNotif.BodyLocString ) ) );

            break;  // Just need the first one.
         }
      }

      // story line notification... if the player is below level 2, and hasn't played in 24 hours, make this note!
      if( playerMeta.PlayerLevel < 2 )
      {
         // lookup local notification DBID
         FProtoLocalNotif protoNotif =  TangoMeta.FMeta.NotifManager.GetProtoLocalNotif( "Level1Reminder" );
         if( protoNotif != null )
         {
            string title = FLoc.GetString( protoNotif.TitleLocString );
            string message = FLoc.GetString( protoNotif.BodyLocString );
            mNotifsToSchedule.Add( new FLocalNotifInfo( protoNotif.DBID, 24 * 3600, title, message ) );
         }
      }

      // Analytics Logs
      int numScheduledNotifs = mNotifsToSchedule.Count;
      AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent( FApp.MetaManager, "ScheduleLocalNotifications", numScheduledNotifs.ToString() );

      for( int i = 0; i < numScheduledNotifs; i++ )
      {
         // The entry's DBID is passed as the badge number argument.
         Schedule( mNotifsToSchedule[i], mNotifsToSchedule[i].DBID );
      }
   }

   // ----------------------------------------------
   // - Helper classes.                            -
   // ----------------------------------------------
   public class FLocalNotifInfo
   {
      /// <summary>
      /// Holds one pending notification: its DBID, its delay in seconds from scheduling, and its
      /// localized title and message.
      /// </summary>
      public FLocalNotifInfo( int dbid, float secondsFromNow, string title, string message )
      {
         DBID = dbid;
         SecondsFromNow = secondsFromNow;
         Title = title;
         Message = message;
      }

      public int DBID { get; set; }
      public float SecondsFromNow { get; set; }
      public string Title { get; set; }
      public string Message { get; set; }
   }
}
