/*
 * Dispatches season-related server messages by exact runtime type and builds the season countdown
 * text. OnBotNetMessage looks up the message type in mMessageHandlers; the only entry stores the
 * new season end time on the player meta and then calls any listeners added through
 * AddOnPushSeasonRollOver. GetSeasonEndNotificationString reads that end time back against the
 * current UTC time to choose a localized message.
 */
using System;
using System.Collections.Generic;
using BXPCoreUtil;

public class FSeasonManager
  {
    public static bool mHasRollOver = false;
    public static bool mShowedRollOver = false;

    // Called when  push is received
    Action<NetworkProtocols.PushSeasonRollOver> OnPushSeasonRollOver;

    // store a map for handling the different messages.
    protected Dictionary<Type, Action<NetworkProtocols.BotNetMessage>> mMessageHandlers = new Dictionary<Type, Action<NetworkProtocols.BotNetMessage>>();

    //--------------------------------------------------------------------------------------------------------------------
    public FSeasonManager()
      {
        Init();
      }
    
    //--------------------------------------------------------------------------------------------------------------------
    public void Init()
      {
        // Clearing first lets Init run again without Add throwing on a duplicate key.
        mMessageHandlers.Clear();
        mMessageHandlers.Add(typeof(NetworkProtocols.PushSeasonRollOver), Handle_PushSeasonRollOver);
      }

    //--------------------------------------------------------------------------------------------------------------------
    void Handle_PushSeasonRollOver(NetworkProtocols.BotNetMessage msg)
    {
      // The cast holds because this handler is registered only for PushSeasonRollOver.
      NetworkProtocols.PushSeasonRollOver push = (NetworkProtocols.PushSeasonRollOver)msg;

      if (FApp.PlayerMeta != null)
      {
        // Player meta is updated before the listeners run, so they see the new end time.
        FApp.PlayerMeta.RankedSeasonEndOn = push.NewSeasonEndOn;
      }

      if (OnPushSeasonRollOver != null)
      {
        OnPushSeasonRollOver(push);
      }
    }

    //--------------------------------------------------------------------------------------------------------------------
    public bool OnBotNetMessage(NetworkProtocols.BotNetMessage message)
    {
        // Exact type lookup: a subclass of a registered message type finds no handler and returns
        // false.
        Type msgType = message.GetType();
        if ( mMessageHandlers.ContainsKey(msgType))
        { 
            // invoke handler
            mMessageHandlers[msgType](message);
        }
        else
        {
            return false;
        }

        return true;
    }

    //--------------------------------------------------------------------------------------------------------------------
    public void AddOnPushSeasonRollOver (Action<NetworkProtocols.PushSeasonRollOver> onSeasonRollOver)
    {
      // Removing first keeps the same delegate from being added twice when this is called again.
      OnPushSeasonRollOver -= onSeasonRollOver;
      OnPushSeasonRollOver += onSeasonRollOver;
    }

    //--------------------------------------------------------------------------------------------------------------------
    internal string GetSeasonEndNotificationString(bool highlightTime = false)
    {
      // DateTime.MinValue on the player meta means no season end time is known.
      if (FApp.PlayerMeta == null || FApp.PlayerMeta.RankedSeasonEndOn == DateTime.MinValue)
       {
        return FLoc.GetString("PageSeasonEndNotification.NoSeason");
       }

      TimeSpan difference = FApp.PlayerMeta.RankedSeasonEndOn - DateTime.UtcNow;
      // Days truncates, so 10 days 5 hours returns empty text. A past end time gives a negative
      // value and falls through to the ended check below.
      if (difference.Days >= 10)
       {
        // Don't show a countdown for anything over 10 days
        // Seasons are expected to be over two weeks, so this is for the start of a season
        return string.Empty;
       }

      if (difference < TimeSpan.Zero)
       {
        return FLoc.Format("PageSeasonEndNotification.SeasonHasEnded", FApp.PlayerMeta.RankedSeasonID);
       }

      // Days are rounded up, e.g. 3 days 5 hours left shows 4.
      if (difference.Days >= 1)
       {
        if (highlightTime)
         {
          return FLoc.Format("PageSeasonEndNotification.DaysLeft.Highlighted", FApp.PlayerMeta.RankedSeasonID, difference.Days + 1);
         }

        return FLoc.Format("PageSeasonEndNotification.DaysLeft", FApp.PlayerMeta.RankedSeasonID, difference.Days + 1);
       }
       
      // Hours are also rounded up, e.g. 2 hours 30 minutes shows 3; a span that fails this test,
      // such as 45 minutes, gets the final messages below.
      if (difference.Hours >= 1 && difference.Minutes > 0)
       {
        if (highlightTime)
         {
          return FLoc.Format("PageSeasonEndNotification.HoursLeft.Highlighted", FApp.PlayerMeta.RankedSeasonID, difference.Hours + 1);
         }
        return FLoc.Format("PageSeasonEndNotification.HoursLeft", FApp.PlayerMeta.RankedSeasonID, difference.Hours + 1);
       }
      
      if (highlightTime)
       {
        return FLoc.Format("PageSeasonEndNotification.Highlighted", FApp.PlayerMeta.RankedSeasonID);
       }

      return FLoc.Format("PageSeasonEndNotification.HourLeft", FApp.PlayerMeta.RankedSeasonID);
    }
  }
