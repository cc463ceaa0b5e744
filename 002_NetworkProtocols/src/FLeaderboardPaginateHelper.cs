/*
 * Tracks which page of a guild leaderboard is shown and caches pages of entries fetched through
 * FLeaderboardManager, twelve entries per page. Going to an uncached page requests five pages
 * starting there, and going near the edge of the cached range requests the next or previous batch.
 * Each response is split into pages by its start rank and stored, then OnLeaderboardInfoReceived
 * fires; GetGuildInfoList then joins all cached pages in order and records where the current page
 * sits in that list. NumAllGuilds stays -1 until the first response arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkProtocols;

public class FLeaderboardPaginateHelper
{
	public enum LeaderboardPagingDirection
	{
		None,
		PageUp,
		PageDown
	}
	
	public LeaderboardPagingDirection LastDirection;
	public int CurrentPage { get; protected set; }
	
	public int PageNumForScrollListGrid { get { return mPageNumForScrollListGrid; } }

    /// <summary>
    /// Counts whole pages only: 30 guilds give 30 / 12 = 2, and an unknown count of -1 gives 0.
    /// </summary>
    public int NumPages { get { return NumAllGuilds == -1 ? 0 : NumAllGuilds / cEntriesPerPage; } }
	public bool IsAtFirstPage { get { return CurrentPage == 0; } }
	/// <summary>
	/// Uses the rounded-up page count: 30 guilds give ceil(2.5) = 3 pages, so index 2 is last; with
	/// no count, or an unknown one, every page counts as last and ToNextPage does nothing.
	/// </summary>
	public bool IsAtLastPage { get {return NumAllGuilds <= 0 ? true : CurrentPage == Math.Ceiling((double)NumAllGuilds / cEntriesPerPage) - 1; }}
	
	protected const int cPageRangeToGetNewGuildInfo = 2;
	protected const int cEntriesPerPage = 12;
	protected const int cPagePerRequest = 5;
	
	public int NumAllGuilds = -1;
	
	protected Dictionary<int, List<GuildLeaderboardInfoForNetwork>> mPageToGuildInfoListDict = new Dictionary<int, List<GuildLeaderboardInfoForNetwork>>();
	protected int mPageNumForScrollListGrid = -1;
	protected int mPendingRequestCount = 0;
	
	protected event Action OnLeaderboardInfoReceived;
	public void AddOnLeaderboardInfoReceived(Action action)
	{
		OnLeaderboardInfoReceived -= action;
		OnLeaderboardInfoReceived += action;
	}
	
	public void RemoveOnLeaderboardInfoReceived(Action action)
	{
		OnLeaderboardInfoReceived -= action;
	}

	/// <summary>
	/// Min and Max throw on an empty cache, so their callers first check that the current page is
	/// cached.
	/// </summary>
	protected int mMinPageAcquired { get { return mPageToGuildInfoListDict.Keys.Min(); } }
	protected int mMaxPageAcquired { get { return mPageToGuildInfoListDict.Keys.Max(); } }
	
	public void Init()
	{
		LastDirection = LeaderboardPagingDirection.None;
		if(mPageToGuildInfoListDict == null)
			mPageToGuildInfoListDict = new Dictionary<int, List<GuildLeaderboardInfoForNetwork>>();
		mPageToGuildInfoListDict.Clear();
	}
	
	public void SetRankToCheck(int rank)
	{
		if(NumAllGuilds != -1 && rank > NumAllGuilds)
			return;
		// Ranks are 1-based: ranks 1 to 12 map to page 0 and rank 13 to page 1.
		int pageToGo = (rank - 1) / cEntriesPerPage;
		SetCurrentPage(pageToGo);
	}
	
	public void SetCurrentPage(int page)
	{
		// The comparison runs before CurrentPage is overwritten; moving to a lower page index
		// counts as paging down.
		bool isPageDown = page < CurrentPage;
		CurrentPage = page;
		//we have not asked for any info
		if (!mPageToGuildInfoListDict.ContainsKey(page))
		{
			// An uncached page fetches five pages from there, 60 entries starting at rank page ×
			// 12 + 1.
			RequestGuildInfoListFromPage(page, cEntriesPerPage, cPagePerRequest);
			return;
		}
		
		//sometimes we got to the end
		//and the info data is not enough
		if (isPageDown)
		{
			//we are on the top now, return
			if (mMinPageAcquired == 0)
			{
				return;
			}
			// Prefetches when the current page is within one page of the lowest cached one: with
			// pages 10 to 14 cached, moving to 10 requests 60 entries from page 5, covering pages
			// 5 to 9; a negative start is raised to 0.
			if (Math.Abs(this.CurrentPage - mMinPageAcquired) < cPageRangeToGetNewGuildInfo)
			{
				//request some more info
				RequestGuildInfoListFromPage(mMinPageAcquired - cPagePerRequest, cEntriesPerPage, cPagePerRequest);
			}
		}
		else
		{
			//we are on the bottom now, return
			if (mMaxPageAcquired == NumPages)
			{
				return;
			}
			// With pages 0 to 4 cached, moving to 3 gives |3 − 4| = 1, under 2, so pages 5 to 9
			// are requested.
			if (Math.Abs(this.CurrentPage - mMaxPageAcquired) < cPageRangeToGetNewGuildInfo)
			{
				//request some more info
				RequestGuildInfoListFromPage(mMaxPageAcquired + 1, cEntriesPerPage, cPagePerRequest);
			}
		}
	}
	
	public List<GuildLeaderboardInfoForNetwork> GetGuildInfoList()
	{
		if (!mPageToGuildInfoListDict.ContainsKey(CurrentPage))
		{
			return null;
		}
		
		int in_page = 0;
		List<GuildLeaderboardInfoForNetwork> res = new List<GuildLeaderboardInfoForNetwork>();
		// in_page counts only cached pages, so it ends up as the current page's position among
		// them, which is the scroll index.
		for (int page = mMinPageAcquired; page <= mMaxPageAcquired; ++page)
		{
			if (!mPageToGuildInfoListDict.ContainsKey(page))
				continue;
			if (page == CurrentPage)
			{
                mPageNumForScrollListGrid = in_page;
			}
           
            if (mPageToGuildInfoListDict[page] != null)
				res.AddRange(mPageToGuildInfoListDict[page]);
			++in_page;
		}
		
		return res;
	}
	
	protected void RequestGuildInfoListFromPage(int page, int entriesPerPage = cEntriesPerPage, int pagePerRequest = cPagePerRequest)
	{
		if (page < 0)
		{
			page = 0;
		}
		// Pages are 0-based and ranks 1-based: page 2 asks for 60 entries starting at rank 25.
		FApp.LeaderboardManager.SendRequestGuildLeaderboardInfo((uint) page * (uint)entriesPerPage + 1 , entriesPerPage * pagePerRequest);
		// Subscribes while replies are pending; the handler removes itself when the last response arrives.
		if (mPendingRequestCount++ == 0)
			FApp.LeaderboardManager.AddOnLeaderboardInfoReceived(ReceiveLeaderboardInfo);
	}
	
	protected void ReceiveLeaderboardInfo(ResponseGuildLeaderboardInfo info)
	{
		// Any leaderboard reply raised by the manager lowers the counter; holding it at 0 lets a
		// later request subscribe again.
		if (--mPendingRequestCount <= 0)
		{
			mPendingRequestCount = 0;
			FApp.LeaderboardManager.RemoveOnLeaderboardInfoReceived(ReceiveLeaderboardInfo);
		}
		
		NumAllGuilds = info.NumAllGuilds;
		
		if(info.GuildList != null) {
			List<GuildLeaderboardInfoForNetwork> guildList = info.GuildList;
			// StartRank 25 gives page 2; the division lines up with pages because requests start
			// one past a multiple of 12.
			int currentStartPage = (int)info.StartRank / cEntriesPerPage;
			List<GuildLeaderboardInfoForNetwork> tempGuilds = new List<GuildLeaderboardInfoForNetwork>();
            for (int i = 0; i < guildList.Count; ++i)
            {
                tempGuilds.Add(guildList[i]);
                // Splits into chunks of twelve, the last one possibly shorter: 30 entries from
                // rank 1 fill pages 0 and 1 with 12 each and page 2 with 6.
                if (tempGuilds.Count >= cEntriesPerPage || i == guildList.Count - 1)
                {
                    mPageToGuildInfoListDict[currentStartPage] = tempGuilds;
                    tempGuilds = new List<GuildLeaderboardInfoForNetwork>();
                    currentStartPage++;
                }
            }

            if (OnLeaderboardInfoReceived != null)
            {
                OnLeaderboardInfoReceived();
            }
        }
	}
	
	public void ToNextPage()
	{
		if (!IsAtLastPage)
		{
			SetCurrentPage(CurrentPage + 1);
			LastDirection = LeaderboardPagingDirection.PageUp;
		}
	}
	
	public void ToPrevPage()
	{
		if (!IsAtFirstPage)
		{
			SetCurrentPage(CurrentPage - 1);
			LastDirection = LeaderboardPagingDirection.PageDown;
		}
	}
}
