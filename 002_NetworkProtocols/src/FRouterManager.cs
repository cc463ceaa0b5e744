/*
 * Polls a single HTTP router request and turns the reply into a routing decision. Query appends
 * the build number to the server address, sets the state to Requesting and starts the request.
 * CheckProgress is then called repeatedly: until the download is done it only returns the state,
 * and afterwards it parses the JSON once, sets Routed, Rejected or Failed, records the override
 * build number and raises RouterMessageEvent when the response carries a message. Every state
 * change goes through CurrentState, which updates the consecutive-failure count and sends an
 * analytics fact.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BXPCoreUtil;
using TangoMeta;
using TangoSim;

using UnityEngine;


/// <summary>
/// Routed means a redirect was received, Rejected means a valid reply without one, and Failed means
/// a bad HTTP status, an empty body or JSON that did not parse.
/// </summary>
public enum RoutingState
 {
  None,
  Requesting,
  Routed,
  Rejected,
  Failed
 }

// The router's answer; from Maintenance upward the player is shown a message.
public enum RoutingResultCode
 {
  None,
  Custom,
  Maintenance,
  Upgrade,
  Error
 }

//=====================================================================================================================
// FRouterManager
//
//   Central manager for reading a routing struct.  Expected to run a single time at startup to determine where the
//     client should connect to.
//=====================================================================================================================
public class FRouterManager
 {
  // Number of consecutive failures to connect after which TooManyConsecutiveFailures is set.
  public const int cMaxConsecutiveFailures = 5;

  //-------------------------------------------------------------------------------------------------------------------
  // Protected
  protected RoutingState mState;
  /// <summary>
  /// Request in flight; set by Query and cleared by CheckProgress once the download is done, so
  /// each reply is processed only once.
  /// </summary>
  protected WWW mWWW;
  /// <summary>
  /// Last parsed reply, read by all the result properties; they report null, -1 or None while it is
  /// null.
  /// </summary>
  protected RouterResponse mResponse;

  //-------------------------------------------------------------------------------------------------------------------
  // Public
  public event System.Action RouterMessageEvent;

  //-------------------------------------------------------------------------------------------------------------------
  public FRouterManager()
   {
   }

  //-------------------------------------------------------------------------------------------------------------------
  public RoutingState CurrentState
   {
    get { return mState; }
    set
     {
      // Setting the same state again does nothing, so no count change and no analytics fact.
      if (value != mState)
       {
        RoutingState oldState = mState;

        FCoreUtil.Log("FRouterManager.CurrentState changing from {0} to {1}", mState, value);
        mState = value;
        switch (mState)
         {
          case RoutingState.Failed:
            // Only Failed and Routed touch the counter; Rejected and Requesting leave it alone, so
            // five Failed results with no Routed between them trip TooManyConsecutiveFailures.
            ConsecutiveFailures++;
            break;
          case RoutingState.Routed:
            ConsecutiveFailures = 0;
            break;
         }

        string workingUrl = null;
        // The URL is only reported while a request is held; CheckProgress clears mWWW before it
        // sets the result state, so those changes report a null URL.
        if (mWWW != null)
         {
          workingUrl = mWWW.url;
         }


        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientRouterManagerState(FApp.MetaManager, eRouterManagerEventType.RoutingStateChanged, mState, oldState, ConsecutiveFailures, workingUrl);
       }
     }
   }

  //-------------------------------------------------------------------------------------------------------------------
  public int ConsecutiveFailures { get; protected set; }

  //-------------------------------------------------------------------------------------------------------------------
  public bool TooManyConsecutiveFailures
   {
    get {  return ConsecutiveFailures >= cMaxConsecutiveFailures; }
   }

  //-------------------------------------------------------------------------------------------------------------------
  public string RedirectUri
   {
    get { return mResponse == null ? null : mResponse.Redirect; }
   }

  //-------------------------------------------------------------------------------------------------------------------
  public int Override
   {
    get { return mResponse == null ? -1 : mResponse.Override; }
   }

  //-------------------------------------------------------------------------------------------------------------------
  public RoutingResultCode ResultCode
    {
      // Casts the parsed code to the enum; with no reply this is 0, which is None.
      get { return (RoutingResultCode)(mResponse == null ? 0 : (int)mResponse.Code); }
    }

  //-------------------------------------------------------------------------------------------------------------------
  public List<CustomMessage> Custom
   {
    get { return mResponse == null ? null : mResponse.Custom; }
   }

  //-------------------------------------------------------------------------------------------------------------------
  public class CustomMessage
   {
    /// <summary>
    /// One entry of the reply's Custom list, holding a language tag, title and body.
    /// </summary>
    public CustomMessage() { }

    public string Lang
     {
      get;
      set;
     }

    public string Title
     {
      get;
      set;
     }

    public string Body
     {
      get;
      set;
     }
   }

  //-------------------------------------------------------------------------------------------------------------------
  public bool HaveMessage
   {
    get { return mResponse != null && mResponse.HasMessage; }
   }

  //-------------------------------------------------------------------------------------------------------------------
  public bool CanConnect
   {
    // Same test CheckProgress uses to choose Routed.
    get { return mResponse != null && mResponse.Redirect != null; }
   }

  //-------------------------------------------------------------------------------------------------------------------
  public string RouterString
    {
      get { return mResponse == null ? null : mResponse.RouterString; }
    }

  //-------------------------------------------------------------------------------------------------------------------
  public void Query(string serverUri)
   {
    // The build number is added as the last path segment after "/route/".
    serverUri += "/route/" + FVersionInfo.BuildNumber;
    

    // Requesting is set before the new request exists, so its analytics fact still carries the
    // previous request's URL, if any.
    CurrentState = RoutingState.Requesting;
    FCoreUtil.Log("Making router request to : " + serverUri);
    AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientRouterManagerState(FApp.MetaManager, eRouterManagerEventType.SendingQuery, CurrentState, null, ConsecutiveFailures, serverUri);
    mWWW = new WWW(serverUri);
   }

  //-------------------------------------------------------------------------------------------------------------------
  public RoutingState CheckProgress()
   {
    // Non-blocking: with no request, or one still downloading, the current state is returned
    // unchanged.
    if (mWWW == null)
      return CurrentState;

    if (!mWWW.isDone)
      return CurrentState;

    string responseText = mWWW.text;
    string allHeaders = null;
    int httpCode = 0;
    // Unity's WWW puts the HTTP status line under "STATUS", e.g. "HTTP/1.1 200 OK"; the second
    // token is parsed. A missing header or an unparsable token leaves httpCode at 0, which counts
    // as failure.
    if (mWWW.responseHeaders != null && mWWW.responseHeaders.TryGetValue("STATUS", out allHeaders))
    {
      Int32.TryParse(allHeaders.Split(' ').Skip(1).FirstOrDefault(), out httpCode);
    }

    string workingUrl = null;
    if (mWWW != null)
     {
      workingUrl = mWWW.url;
     }
    mWWW = null;

    // Needs both status 200 and a non-empty body; anything else goes to Failed.
    if (httpCode == 200 && !String.IsNullOrEmpty(responseText))
     {
       FCoreUtil.Log("Router response: " + responseText);
       mResponse = TangoMeta.JsonHelper.Deserialize<RouterResponse>(responseText);
       if (mResponse == null)
        {
          FCoreUtil.Warning("Did not get a valid router response ('{0}' is not valid JSON)", responseText);
          AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientRouterManagerState(FApp.MetaManager, eRouterManagerEventType.QueryResponse, CurrentState, null, ConsecutiveFailures, workingUrl, ResultCode, RedirectUri, Override, RouterString);
          // The analytics fact above is sent before the state changes, so it still reports
          // Requesting.
          CurrentState = RoutingState.Failed;
        }
       else if (mResponse.Redirect == null)
        {
          AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientRouterManagerState(FApp.MetaManager, eRouterManagerEventType.QueryResponse, CurrentState, null, ConsecutiveFailures, workingUrl, ResultCode, RedirectUri, Override, RouterString);
          // A valid reply without a redirect; it may still carry a message that is raised below.
          CurrentState = RoutingState.Rejected;
        }
       else
        {
          AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientRouterManagerState(FApp.MetaManager, eRouterManagerEventType.QueryResponse, CurrentState, null, ConsecutiveFailures, workingUrl, ResultCode, RedirectUri, Override, RouterString);
          CurrentState = RoutingState.Routed;
        }

       // When the JSON did not parse mResponse is null, so -1 is stored here.
       FSim.RouterBuildNumber = Override;
     }
    else
     {
      string responseTextDebug = responseText == null ? "null" : ("'" + responseText + "'");
      FCoreUtil.Warning("Router response (httpStatus: {0}, text: {1}) was not valid", httpCode, responseTextDebug);
      AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientRouterManagerState(FApp.MetaManager, eRouterManagerEventType.QueryResponse, CurrentState, null, ConsecutiveFailures, workingUrl, ResultCode, RedirectUri, Override, RouterString);
      CurrentState = RoutingState.Failed;
     }

    // Raised after the final state is set, so handlers can read ResultCode, Custom and
    // CurrentState.
    if (HaveMessage && RouterMessageEvent != null)
    {
      RouterMessageEvent();
    }

    return CurrentState;
   }

  //-------------------------------------------------------------------------------------------------------------------
  [System.Runtime.Serialization.DataContract]
  protected class RouterResponse
   {
    public RouterResponse() { }

    [System.Runtime.Serialization.DataMember]  public string Redirect;
    /// <summary>
    /// Starts at -1, so a reply without "Override" reads as -1.
    /// </summary>
    [System.Runtime.Serialization.DataMember][System.ComponentModel.DefaultValue(-1)]  public int Override = -1;
    [System.Runtime.Serialization.DataMember]  public RoutingResultCode Code;
    [System.Runtime.Serialization.DataMember]  public List<CustomMessage> Custom;
    [System.Runtime.Serialization.DataMember]  public string RouterString;

    /// <summary>
    /// True for any custom message list, and for the Maintenance, Upgrade and Error codes, which
    /// come after Custom in the enum.
    /// </summary>
    public bool HasMessage { get { return Custom != null || Code >= RoutingResultCode.Maintenance; } }
   }
 }
