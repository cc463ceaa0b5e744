/*
 * Plays a card from a player's hand. CardID and optional target data are sent over the network,
 * and the target data's SourceID selects the playing player. Execution checks CanPlayCard first;
 * on failure it queues a hand resync for the client. On success it queues the played-card visual,
 * pauses substeps for the playback when that is allowed, and then calls PlayCard. The substep
 * entries are popped in a finally block, so they are released on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TangoSim
{
  public class FSimCommandPlayCard : FSimCommand
  {
    public override CommandTypes CommandType { get { return CommandTypes.PlayCard; } }

    public int               CardID        = -1;
    public FSimTargetData    TargetData;

    /// <summary>
    /// Static and shared by all instances; sets how long substeps are delayed for a card's
    /// playback.
    /// </summary>
    public static float mCardPlaybackTime = 5.0f;

    public FSimCommandPlayCard()
    {
    }
    public FSimCommandPlayCard(int cardID, FSimTargetData targetData)
    {
      CardID = cardID;
      TargetData = targetData;
    }

    /// <summary>
    /// A bool presence flag comes before the target data, so that null can be sent.
    /// </summary>
    protected override void NetWriteInternal(FBinWriter writer)
    {
      base.NetWriteInternal(writer);
      writer.Write(CardID);
      if (TargetData != null) {
        writer.Write(true);
        TargetData.NetWrite(writer);
      } else {
        writer.Write(false);
      }
    }
    protected override void NetReadInternal(FBinReader reader)
    {
      base.NetReadInternal(reader);
      CardID = reader.ReadInt();
      bool hasTargetData = reader.ReadBool();
      // With no flag set, TargetData is cleared to null, which makes InternalExecute fail.
      if (hasTargetData) {
        TargetData = new FSimTargetData();
        TargetData.NetRead(reader);
      } else {
        TargetData = null;
      }
    }

    public override bool InternalExecute(FSimWorld simWorld)
    {
      if (TargetData == null) { return false; }

      // The playing player comes from TargetData.SourceID rather than from a field of this
      // command.
      FSimPlayer simPlayer = simWorld.GetPlayer(TargetData.SourceID);
      if (simPlayer == null || simPlayer.Piles == null) { return false; }
      ++simPlayer.NumberCommands;

      // Stays Fail when no card has CardID, which leads into the resync path below.
      CanPlayCardResults result = CanPlayCardResults.Fail;
      FSimCard simCard = simWorld.GetCardByID(CardID);
      if (simCard != null) {
        if (TargetData.Targets != null) {
          // Passes the target count, or -1 when Targets is null.
          result = simPlayer.CanPlayCard(FRandom.Generic, simCard, TargetData, TargetData.Targets.Count);
        }
        else {
          result = simPlayer.CanPlayCard(FRandom.Generic, simCard, TargetData, -1);
        }
      }

      if (result != CanPlayCardResults.Success) {
        // Rejection queues a resync of this player's hand so the client's view matches the sim.
        FVisCommandSyncHand visSync = new FVisCommandSyncHand(simPlayer.SimID);
        simWorld.AddVisCommand(visSync, false);
        return false;
      }

      FVisCommandPlayedCard visPlayedCard = new FVisCommandPlayedCard(simPlayer, CardID);
      if (TargetData.Targets != null) {
        visPlayedCard.Targets.AddRange(TargetData.Targets);
      }
      visPlayedCard.SourceID = TargetData.SourceID;
      visPlayedCard.SecondarySourceID = TargetData.SecondarySourceID;
      // The visual is queued before PlayCard runs, so a later failure can only mark it NoOp.
      simWorld.AddVisCommand(visPlayedCard, false);


      //  Stop for card play - Don't play in headless mode
      try {
        if (simWorld.SafeForVisLimitedAdvance) {
          // Delays by 5% more than the playback time: 5.0 * 1.05 = 5.25 with the default.
          simWorld.SubStepManager.PushLowerAndDelayWithTime(mCardPlaybackTime * 1.05f);
          simWorld.SubStepManager.Push(0.0f, false);
          simWorld.SubStepManager.Push(0.0f, false);
        }

        // Runs only after CanPlayCard returned Success.
        if (!simPlayer.PlayCard(CardID, TargetData)) {
          String targetInfo = "";
          if (TargetData.Targets != null) {
            targetInfo = "  " + TargetData.Targets.Count + " targets: ";
            for (int tar = 0; tar < TargetData.Targets.Count; ++tar) {
              targetInfo += ", " + TargetData.Targets[tar].ToString();
            }
          } else { targetInfo = " TargetData.Targets==null"; }
          FSim.Warning("SimPlayer.CanPlayCard returned Success but PlayCard failed for: " + simCard.ProtoCardName + targetInfo);
          // Flags the visual that is already queued so it is not shown as a real play.
          visPlayedCard.NoOp = true;
          return false;
        }
      } finally {
        // Pops exactly the three entries pushed above, under the same condition, so the substep
        // stack stays balanced after an early return or an exception.
        if (simWorld.SafeForVisLimitedAdvance) {
          simWorld.SubStepManager.Pop_PushLowerAndDelayWithTime();
          simWorld.SubStepManager.Pop();
          simWorld.SubStepManager.Pop();
        }
      }
      return true;
    }

    public override String ToString()
    {
      // Appends the card ID to the base description.
      return base.ToString() + ", CardID=" + CardID;
    }

    public override void Sync(FSimSync sync)
    {
      base.Sync(sync);
      sync.Log("CardID", CardID);
      // Target data is logged only when present.
      if (TargetData != null) { TargetData.Sync(sync); }
    }
  }
}
