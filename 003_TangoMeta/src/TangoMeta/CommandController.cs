/*
 * Runs batches of meta commands for one session on the server and reports the outcome.
 * HandleBatchMessage calls RunBatchEndpoint, which turns any exception into a failed batch result,
 * and then passes the result to the registered callback. RunBatch loads the player state once,
 * then runs each command in order against a shared FMetaManagerServer. Per-command change handlers
 * collect each command's meta changes, stats changes and awards into parallel lists. Once the loop
 * ends, ApplyDatabaseChanges writes those lists to the database, and analytics events are raised
 * for each command and for the whole batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using TangoMeta.Messages;
using Tango.Server;

namespace TangoMeta
{
  public class CommandController
  {
    /// <summary>
    /// Ten seconds. A command timestamp more than this far ahead of the server clock is logged as a
    /// temporal error.
    /// </summary>
    static protected TimeSpan AllowedTimeDifference = new TimeSpan(0, 0, 10);

    /// <summary>
    /// Receives the session token, the wrapped result, the batch ID (negative on failure), the
    /// success flag and whether the client must acknowledge the response.
    /// </summary>
    public delegate void BatchResultHandler(ulong sessionToken, MetaBatchResultMessage resultMessage, int batchId, bool wasSuccess, bool requireAckedResponse);
    protected BatchResultHandler mResultCallback;

    public ITangoMetaDatabase MetaDatabase { get; protected set; }
    public FServerPlatformManager ServerPlatformManager { get; protected set; }

    public CommandController(ITangoMetaDatabase metaDatabase, FServerPlatformManager serverPlatformManager)
    {
      MetaDatabase = metaDatabase;
      ServerPlatformManager = serverPlatformManager;
    }

    public void RegisterBatchResponseHandler(BatchResultHandler handler)
    {
      mResultCallback = handler;
    }

    /// <summary>
    /// When set, commands implementing IMetaCommandSpitfireInternal are given RestrictedCommand
    /// validity and are not run.
    /// </summary>
    public bool RejectSpitfireInternalCommands
    {
      get; set;
    }

    /// <summary>
    /// When set, commands implementing IMetaCommandRestricted are refused, and error text sent back
    /// omits exception details.
    /// </summary>
    public bool RestrictCommands { get; set; }

    protected event Action<FMetaManager, AnalyticsTransportFactTangoTechnicalBatch> AnalyticsBatchEvent;
    protected event Action<FMetaManager, AnalyticsTransportFactTangoTechnicalCommand> AnalyticsBatchCommandEvent;

    public void AddAnalyticsBatchEvent(Action<FMetaManager, AnalyticsTransportFactTangoTechnicalBatch> action)
    {
      // Removing before adding keeps a handler from being subscribed twice, so repeated
      // registration still delivers each event once.
      AnalyticsBatchEvent -= action;
      AnalyticsBatchEvent += action;
    }

    public void RemoveAnalyticsBatchEvent(Action<FMetaManager, AnalyticsTransportFactTangoTechnicalBatch> action)
    {
      AnalyticsBatchEvent -= action;
    }

    public void AddAnalyticsBatchCommandEvent(Action<FMetaManager, AnalyticsTransportFactTangoTechnicalCommand> action)
    {
      AnalyticsBatchCommandEvent -= action;
      AnalyticsBatchCommandEvent += action;
    }

    public void RemoveAnalyticsBatchCommandEvent(Action<FMetaManager, AnalyticsTransportFactTangoTechnicalCommand> action)
    {
      AnalyticsBatchCommandEvent -= action;
    }

    /// <summary>
    /// Negative means disabled. Once set to a batch ID, RunBatchEndpoint ends the process when that
    /// batch arrives.
    /// </summary>
    protected int mExitOnBatchReceipt = -1;
    public void SetExitOnBatchReceipt(int id)
    {
      // Negative IDs are ignored, so a disabled setting cannot be switched on by accident with -1.
      if (id >= 0)
      {
        FCoreUtil.Warning("CONFIGURED TO EXIT ON RECEIPT OF BATCH ID {0}. UNLESS YOU JUST CONFIGURED THIS, IT'S PROBABLY NOT RIGHT!", id);
        mExitOnBatchReceipt = id;
      }
    }
    public void HandleBatchMessage(FTangoSession session, MetaBatchMessage batchMessage)
    {
      MetaBatchResultMessage resultMessage;
      int batchId;
      bool requireAckedResponse;
      bool wasSuccess = RunBatchEndpoint(session, batchMessage, out resultMessage, out batchId, out requireAckedResponse);
      if (mResultCallback != null)
      {
        // With no session there is no token to reply to, so the message is logged in full and no
        // callback is made.
        if (session == null)
        {
          var lMessageJson = JsonHelper.SerializeVerbose(batchMessage);
          FCoreUtil.Error($"HandleBatchMessage session==null ####success####={wasSuccess} ####msg####={lMessageJson} ####result####={resultMessage}");
          return;
        }
        
        mResultCallback(session.SessionToken, resultMessage, batchId, wasSuccess, requireAckedResponse);
      }
    }

    public bool RunBatchEndpoint(FTangoSession session, MetaBatchMessage batchMessage, out MetaBatchResultMessage resultMessage, out int batchId, out bool requireAckedResponse)
    {
      FMetaCommandBatch batch = null;
      if (batchMessage != null)
      {
        batch = batchMessage.Batch;
      }

      if (mExitOnBatchReceipt >= 0 && batch != null &&
          batch.Id == mExitOnBatchReceipt)
      {
        FCoreUtil.Warning("Exiting because we are configured to exit on receipt of batchId={0}", mExitOnBatchReceipt);
        // The process ends here, before the batch runs, so none of its commands are executed or
        // saved.
        System.Environment.Exit(0);
      }

      FMetaCommandBatchResult batchResult;
      bool wasSuccess;
      try
      {
        batchResult = RunBatch(session, batch);
        wasSuccess = true;

        batchId = batch.Id;
      }
      catch (Exception x)
      {
        string exceptionString = x.ToString();
        string accountIdStr = (session == null) ? "UNKNOWN" : session.SessionToken.ToString();
        string sessionTokenStr = (session == null) ? "UNKNOWN" : session.AccountId.ToString();

        FCoreUtil.Error("Exception running batch (ID: {0}, SessionToken: {1}, AccountID: {2}): {3}", batch?.Id, accountIdStr, sessionTokenStr, exceptionString);

        batchResult = new FMetaCommandBatchResult(batch);
        if (RestrictCommands)
        {
          batchResult.Error = "Error processing batch";
        }
        else
        {
          batchResult.Error = exceptionString;
        }

        wasSuccess = false;
        // On failure the reported ID is one below the batch's ID, or -1 when there is no batch.
        // For example, a failed batch 7 reports 6.
        batchId = (batch?.Id ?? 0) - 1;
      }

      // Wrap results in a message
      resultMessage = new MetaBatchResultMessage();
      resultMessage.BatchResult = batchResult;
      // The acknowledgement requirement comes from the batch itself, and it is false when there is
      // no batch.
      requireAckedResponse = batch != null && batch.RequiresAckedResponse();

      return wasSuccess;
    }

    protected void ApplyDatabaseChanges(ulong accountId, ulong sessionToken, List<FAwardContext> batchAwardContexts, List<List<FMetaChange>> batchMetaChanges, List<List<FStatsChange>> batchStatsChanges, FMetaCommandBatchResult result)
    {
      int commandCount = result.CommandResults.Count;
      // Loops over the command results, which match the three lists one-to-one. Each command in
      // RunBatch adds one entry to every list and one result, including the command that stops the
      // batch early. Its changes are applied too.
      for (int i = 0; i < commandCount; ++i)
      {
        MetaDatabase.ApplyPlayerMetaChanges(accountId, sessionToken, batchAwardContexts[i], batchMetaChanges[i]);
        MetaDatabase.ApplyPlayerStatsChanges(accountId, batchStatsChanges[i]);
      }
    }

    protected FMetaCommandBatchResult RunBatch(FTangoSession session, FMetaCommandBatch batch)
    {
      // The result is created from the batch even when it is null, so the early returns below
      // still send back a result carrying an Error string.
      FMetaCommandBatchResult result = new FMetaCommandBatchResult(batch);

      if (batch == null)
      {
        result.Error = "No batch passed";
        return result;
      }

      int commandCount = batch.CommandCount;
      if (commandCount == 0)
      {
        result.Error = "Empty batch passed";
        return result;
      }

      List<List<FMetaChange>> batchMetaChanges = new List<List<FMetaChange>>(commandCount);
      List<List<FStatsChange>> batchStatsChanges = new List<List<FStatsChange>>(commandCount);
      List<FAwardContext> batchAwardContexts = new List<FAwardContext>(commandCount);
      // Used once, after the loop, to fingerprint the sequence of command type names.
      SHA256Managed mySHA256Managed = new SHA256Managed();

      // Start analytics for this batch.
      AnalyticsTransportFactTangoTechnicalBatch analyticsBatchFact = new AnalyticsTransportFactTangoTechnicalBatch();
      analyticsBatchFact.AccountSUID = session.AccountId;
      analyticsBatchFact.SessionToken = session.SessionToken;
      analyticsBatchFact.BatchID = (ulong)batch.Id;

      string batchCommandNames = "";

      // Start Batch Timer
      var lBatchTimer = new FHighPerfTimer();
      var lLoadUserTimer = new FHighPerfTimer();
      var lSaveUserTimer = new FHighPerfTimer();
      lBatchTimer.Start();
      lLoadUserTimer.Start();
      // Player state is loaded once and shared by every command in the batch, so later commands
      // see earlier commands' changes. The load timer covers only this step.
      FMetaManagerServer metaManager = new FMetaManagerServer(MetaDatabase, session, ServerPlatformManager);
      metaManager.LoadState();
      lLoadUserTimer.Stop();

      // Unwrap Messages
      for (int i = 0; i < batch.Commands.Count; ++i)
      {
        FMetaCommand command = batch.Commands[i];
        command.SetMetaManager(metaManager);

        var commandTimer = new FHighPerfTimer();
        commandTimer.Start();

        // Type names are joined with "." into batchCommandNames. For example, two grant-pack
        // commands give "FMetaCommandGrantPack.FMetaCommandGrantPack.".
        string commandTypeName = "UnknownCommand";
        if (command != null && command.GetType() != null)
        {
          if (!String.IsNullOrEmpty(command.GetType().Name))
          {
            commandTypeName = command.GetType().Name;
          }
          else
          {
            commandTypeName = "CommandNameNullOrEmpty.";
          }
        }

        batchCommandNames += commandTypeName + ".";

        var analyticsCommandFact = new AnalyticsTransportFactTangoTechnicalCommand();
        analyticsCommandFact.AccountSUID = session.AccountId;
        analyticsCommandFact.SessionToken = session.SessionToken;
        analyticsCommandFact.BatchID = (ulong)batch.Id;
        analyticsCommandFact.Name = commandTypeName;
        analyticsCommandFact.DidSucceed = true;

        // The award context and both change lists are added before the command runs, so all three
        // lists stay index-aligned with the command results.
        FAwardContext awardContext = command.GetAwardContext();
        batchAwardContexts.Add(awardContext);

        List<FMetaChange> commandMetaChanges = new List<FMetaChange>();
        batchMetaChanges.Add(commandMetaChanges);
        List<FStatsChange> commandStatsChanges = new List<FStatsChange>();
        batchStatsChanges.Add(commandStatsChanges);

        // The handlers are replaced for each command. Their closures capture this command's own
        // lists, so the manager routes changes to the command currently running.
        metaManager.SetMetaChangeHandler((FMetaChange change) =>
        {
          // track all meta changes in meta changes list
          commandMetaChanges.Add(change);

          // track only IAwardables in award context
          if (change is IAwardable)
          {
            awardContext.AddAward(change as IAwardable);
          }
          else if (!(change is INotAwardable))
          {
            FCoreUtil.Warning("Change of type {0} is not IAwardable or INotAwardable", change.GetType().ToString());
          }
        });

        metaManager.SetStatsChangeHandler((FStatsChange change) =>
        {
          commandStatsChanges.Add(change);
        });

        DateTime? lastCommandUtcNow = null;
        // The previous command's client timestamp is used only for the out-of-order log check
        // below.
        if (i > 0)
        {
          lastCommandUtcNow = batch.Commands[i - 1].UtcNow;
        }

        DateTime commandUtcNow;
        // Commands that ignore their own timestamp are checked against the server clock instead,
        // so their time check always passes.
        if (command.IgnoreUtcNow())
        {
          commandUtcNow = DateTime.UtcNow;
        }
        else
        {
          commandUtcNow = command.UtcNow;
        }

        FMetaCommandResult commandResult = null;
        String commandValidityMessage = null;
        try
        {
          FMetaCommandValidity validity = FMetaCommandValidity.Success;
          if (RestrictCommands)
          {
            if (command is IMetaCommandRestricted)
            {
              validity = FMetaCommandValidity.RestrictedCommand;
            }
          }

          if (RejectSpitfireInternalCommands)
          {
            if (command is IMetaCommandSpitfireInternal)
            {
              validity = FMetaCommandValidity.RestrictedCommand;
            }
          }

          //Validate for temporal discrepancies; these are only logged, the command still proceeds.
          if(!ValidateUtcNow(commandUtcNow))
          {
            FCoreUtil.Log(string.Format("Temporal Error, command gave {0}, server is {1}, diff is {2}, max allowed diff is {3}", commandUtcNow, DateTime.UtcNow, commandUtcNow - DateTime.UtcNow, AllowedTimeDifference));
          }

          //Also validate if the timestamp is weirdly older than the last command, but we will still proceed with the command
          if(lastCommandUtcNow != null && commandUtcNow < lastCommandUtcNow.GetValueOrDefault())
          {
            FCoreUtil.Log(string.Format("Temporal Out Of Order, command gave {0}, previous is {1}", commandUtcNow, lastCommandUtcNow.Value));
          }

          if (validity.IsSuccess)
          {
            commandResult = metaManager.Call(command);
            // For predicted commands, the stats changes collected during the call are attached to
            // the result, unless the command supplies its own result state.
            if (command.GetExecutionStrategy() == ExecutionStrategy.Predicted)
            {
              // Predicted commands return their stats changes with the result
              if(!(command is IMetaCommandResultStateProvider))
              {
                commandResult.GetOrCreatePlayerDelta().StatsChanges = commandStatsChanges;
              }
            }
          }
          else
          {
            analyticsCommandFact.DidSucceed = false;
            commandValidityMessage = validity.ToString();
            // Refused commands get a result carrying the refusal validity, and the manager is
            // never called for them.
            commandResult = new FMetaCommandResult()
            {
              Validity = validity
            };
          }
        }
        catch (Exception x)
        {
          analyticsCommandFact.DidSucceed = false;
          commandValidityMessage = x.ToString();

          FCoreUtil.Log("Exception running command {0} of batch (ID: {1}, SessionToken: {2}, AccountID: {3}): {4}", i,
            batch.Id, session.SessionToken, session.AccountId, commandValidityMessage);

          // An exception inside a command becomes an InternalError result, so the batch carries on
          // to the IsOOS check below instead of throwing out of RunBatch.
          commandResult = new FMetaCommandResult()
          {
            Validity = FMetaCommandValidity.InternalError,
          };
        }

        result.AddResult(commandResult);

        commandTimer.Stop();

        // An OOS result stops the batch at this command. The error names the command's offset,
        // e.g. "Error in command at offset 2", with details only when commands are unrestricted.
        // No command analytics event is raised for it.
        if (commandResult.Validity.IsOOS)
        {
          if (RestrictCommands)
          {
            result.Error = string.Format("Error in command at offset {0}", i);
          }
          else
          {
            result.Error = string.Format("Error in command at offset {0}: {1}", i, commandValidityMessage);
          }
          break;
        }

        analyticsCommandFact.ExecutionTimeInMicroseconds = (ulong)commandTimer.DurationMicro;
        if (AnalyticsBatchCommandEvent != null)
        {
          AnalyticsBatchCommandEvent(metaManager, analyticsCommandFact);
        }
      }

      // The joined names are hashed with SHA-256 and stored as lowercase hex with no dashes. The
      // readable list drops the "FMetaCommand" prefix, e.g. "GrantPack.GrantPack.".
      byte [] stringBytes = UTF8Encoding.ASCII.GetBytes(batchCommandNames);
      byte [] hashedBytes = mySHA256Managed.ComputeHash(stringBytes);
      analyticsBatchFact.CommandSHA256Hash = BitConverter.ToString(hashedBytes).Replace("-", String.Empty).ToLowerInvariant();
      analyticsBatchFact.Commands = batchCommandNames.Replace("FMetaCommand", "");

      // Process result
      lSaveUserTimer.Start();
      // Database writes happen only here, after every command has run or the batch has stopped,
      // and the save timer measures them.
      ApplyDatabaseChanges(session.AccountId, session.SessionToken, batchAwardContexts, batchMetaChanges, batchStatsChanges, result);
      lSaveUserTimer.Stop();

      // End Batch Timer
      lBatchTimer.Stop();

      // Log batch analytics.
      analyticsBatchFact.ExecutionTimeInMicroseconds = (ulong)lBatchTimer.DurationMicro;
      analyticsBatchFact.ExecutionTimeLoadUserInMicroseconds = (ulong)lLoadUserTimer.DurationMicro;
      analyticsBatchFact.ExecutionTimeSaveUserInMicroseconds = (ulong)lSaveUserTimer.DurationMicro;
      if (AnalyticsBatchEvent != null)
      {
        AnalyticsBatchEvent(metaManager, analyticsBatchFact);
      }

      return result;
    }

    /// <summary>
    /// Only timestamps ahead of the server count as errors. Given 12:00:15 against a server time of
    /// 12:00:00, the 15-second difference exceeds 10 and the method returns false. A timestamp
    /// hours in the past returns true.
    /// </summary>
    protected bool ValidateUtcNow(DateTime givenTime)
    {
      var timeDiff = givenTime - DateTime.UtcNow;
      return (timeDiff <= AllowedTimeDifference);
    }
  }
}
