/*
 * Sends guild leaderboard requests over the app's meta connection and routes the replies to
 * subscribers. Incoming messages reach OnBotNetMessage, which looks up a handler by the message's
 * exact runtime type in the table Init fills; the handler casts the message and raises the
 * matching event. The event fields are protected, so the Add and Remove methods are the only way
 * for outside code to subscribe.
 */
using System;
using System.Collections.Generic;
using NetworkProtocols;

public class FLeaderboardManager
{
	public FLeaderboardManager()
	{
		Init();
	}

	/// <summary>
	/// Removing before adding keeps a handler from being subscribed twice, so repeated Add calls
	/// still deliver each reply once.
	/// </summary>
	public void AddOnLeaderboardInfoFromPrevSeasonReceived(Action<ResponseGuildLeaderboardInfoFromPrevSeason> action)
	{
		OnLeaderboardInfoFromPrevSeasonReceived -= action;
		OnLeaderboardInfoFromPrevSeasonReceived += action;
	}
	
	public void RemoveOnLeaderboardInfoFromPrevSeasonReceived(Action<ResponseGuildLeaderboardInfoFromPrevSeason> action)
	{
		OnLeaderboardInfoFromPrevSeasonReceived -= action;
	}
	
	public void AddOnLeaderboardInfoReceived(Action<ResponseGuildLeaderboardInfo> action)
	{
		OnLeaderboardInfoReceived -= action;
		OnLeaderboardInfoReceived += action;
	}
	
	public void RemoveOnLeaderboardInfoReceived(Action<ResponseGuildLeaderboardInfo> action)
	{
		OnLeaderboardInfoReceived -= action;
	}
	
	/// <summary>
	/// Clearing first lets Init run again without Add throwing on a duplicate key.
	/// </summary>
	public void Init()
	{
		mMessageHandlers.Clear();
		mMessageHandlers.Add(typeof(ResponseGuildLeaderboardInfo), Handle_ResponseGuildLeaderboardInfo);
		mMessageHandlers.Add(typeof(ResponseGuildLeaderboardInfoFromPrevSeason), Handle_ResponseGuildLeaderboardInfoFromPrevSeason);
	}

	public void SendRequestGuildLeaderboardInfoFromPrevSeason(uint startRank, int numEntries)
	{
		RequestGuildLeaderboardInfoFromPrevSeason req = new RequestGuildLeaderboardInfoFromPrevSeason();
		req.StartRank = startRank;
		req.NumEntries = numEntries;
		
		FApp.MetaConnection.SendMessageToServer(req);
	}
	
	protected void Handle_ResponseGuildLeaderboardInfoFromPrevSeason(BotNetMessage msg)
	{
		ResponseGuildLeaderboardInfoFromPrevSeason res = (ResponseGuildLeaderboardInfoFromPrevSeason)msg;
		// A reply with no subscriber is dropped.
		if(OnLeaderboardInfoFromPrevSeasonReceived != null)
		{
			OnLeaderboardInfoFromPrevSeasonReceived(res);
		}
	}
	
	public void SendRequestGuildLeaderboardInfo(uint startRank, int numEntries)
	{
		RequestGuildLeaderboardInfo req = new RequestGuildLeaderboardInfo();
		req.StartRank = startRank;
		req.NumEntries = numEntries;
		
		FApp.MetaConnection.SendMessageToServer(req);
	}
	
	protected void Handle_ResponseGuildLeaderboardInfo(BotNetMessage msg)
	{
		ResponseGuildLeaderboardInfo res = (ResponseGuildLeaderboardInfo)msg;
		if(OnLeaderboardInfoReceived != null)
		{
			OnLeaderboardInfoReceived(res);
		}
	}

	/// <summary>
	/// Returns false for message types with no handler; a subclass of a handled type does not
	/// match, because the lookup uses the exact type.
	/// </summary>
	public bool OnBotNetMessage(BotNetMessage message)
	{
		Type t = message.GetType();
		if(mMessageHandlers.ContainsKey(t))
		{
			mMessageHandlers[t](message);
		}
		else
		{
			return false;
		}
		return true;
	}

	protected event Action<ResponseGuildLeaderboardInfo> OnLeaderboardInfoReceived;
	protected event Action<ResponseGuildLeaderboardInfoFromPrevSeason> OnLeaderboardInfoFromPrevSeasonReceived;
	protected Dictionary<Type, Action<BotNetMessage>> mMessageHandlers = new Dictionary<Type, Action<BotNetMessage>>();
}
