/*
 * Turns friend presence changes and rare-card notifications into toast payloads, queues them and
 * shows them one at a time as HUD pages. HandlePresenceChange and HandleRareCardNotification
 * either build a payload or drop the event, and TryToEnqueue stamps the enqueue time and calls
 * UpdateActiveToast. UpdateActiveToast is the only place a payload leaves the queue: it skips
 * stale ones, pushes an FPageToast, records the start time and sends an analytics fact. A queued
 * toast therefore appears only when UpdateActiveToast runs again after the active page has expired
 * and 2 seconds have passed. The debug region fills the queue with random toasts.
 */
using System; 
using System.Collections.Generic; 
using System.Text; 
using UnityEngine; 
using Assets.Scripts; 
using System.Linq; 
using TangoSim; 
 
namespace Assets.Scripts 
{ 
	/// <summary>
	/// Only TimeEnqueued has a public setter; TryToEnqueue sets it so that UpdateActiveToast can
	/// drop payloads older than 5000 ms.
	/// </summary>
	public class FToastPayload 
	{ 
		public FToastPayload(ulong triggerAccountSUID, NetworkProtocols.eToastType type, string text, string analyticString) 
		{ 
			TriggerAccountSUID = triggerAccountSUID; 
			Text = text; 
			Type = type; 
			AnalyticString = analyticString; 
		} 
 
		public ulong TriggerAccountSUID { get; protected set; } 
		public string Text { get; protected set; } 
		public NetworkProtocols.eToastType Type { get; protected set; } 
		public DateTime TimeEnqueued { get; set; } 
		/// <summary>
		/// Sent with the shown fact: the presence enum name for presence toasts, the card's visible
		/// name for rare-card toasts.
		/// </summary>
		public string AnalyticString { get; protected set; } 
	} 
 
	public class FToastManager 
	{ 
		private Queue<FToastPayload> mToastQueue = new Queue<FToastPayload>(); 
		/// <summary>
		/// Non-null while a toast page is up, which stops UpdateActiveToast from starting another
		/// until the page reports HasExpired.
		/// </summary>
		private FPageToast mActiveToastPage = null; 
 
		/// <summary>
		/// A card needs a rarity DBID strictly above this, so rarity 3 itself gets no toast.
		/// </summary>
		private const int cCardRarityThresholdDBID = 3; 
		private const int cToastTimeToLiveMS = 3000; 
		/// <summary>
		/// Starts at DateTime.MinValue, so the 2-second spacing never holds back the first toast.
		/// </summary>
		public DateTime LastToastDisplayedOn { get; set; } 
 
		public int GetTimeToLive() 
		{ 
			// While more toasts are waiting, each one stays up for 2000 ms instead of 3000 ms: the
			// 2 seconds UpdateActiveToast keeps between toast starts, so its expiry shows the next.
			return mToastQueue.Any() ? 2000 : cToastTimeToLiveMS; 
		} 
 
		public void HandlePresenceChange(ulong accountSUID, NetworkProtocols.ePlayerPresence oldPresence, NetworkProtocols.ePlayerPresence newPresence) 
		{ 
			// Same-state changes and any move into or out of in-game presence raise no toast.
			if (oldPresence == newPresence || oldPresence == NetworkProtocols.ePlayerPresence.PlayerPresence_InGame || newPresence == NetworkProtocols.ePlayerPresence.PlayerPresence_InGame) 
			{ 
				return; 
			} 
 
			string username = FApp.SocialManager.GetSocialName(accountSUID); 
			TryToEnqueue(CreatePresenceToast(accountSUID, username, newPresence)); 
		} 
 
		public void HandleRareCardNotification(NetworkProtocols.FriendNotification notification) 
		{ 
			// Other notification types return silently; a null payload means no listed card was
			// rare enough.
			NetworkProtocols.RareCardNotification rareCardNotification = notification as NetworkProtocols.RareCardNotification; 
			if (rareCardNotification == null) 
			{ 
				return; 
			} 
			string name = FApp.SocialManager.GetSocialName(notification.AccountID); 
			FToastPayload payload = CreateRarecardNotification(notification.AccountID, name, rareCardNotification.CardDBIDs); 
			if(payload != null) 
			{ 
				TryToEnqueue(payload); 
			} 
		} 
 
		internal void UpdateActiveToast() 
		{ 
			// One timestamp serves the whole pass, so the spacing check, the age check and
			// LastToastDisplayedOn agree.
			DateTime now = DateTime.Now; 
 
			// remove expired ones 
			if (mActiveToastPage != null && mActiveToastPage.HasExpired) 
			{ 
				mActiveToastPage = null; 
			} 
 
			// if we have no active toast, and it has been 2 seconds since the last toast, and we have an available toast.. Show it
			while (mActiveToastPage == null && LastToastDisplayedOn.AddSeconds(2) <= now && mToastQueue.Any()) 
			{ 
				// Null and stale entries continue to the next one; showing a toast sets
				// mActiveToastPage, which ends the loop, so at most one toast starts per call.
				FToastPayload toast = mToastQueue.Dequeue(); 
				if (toast == null) 
				{ 
					continue; 
				} 
 
				// too old 
				if (toast.TimeEnqueued.AddMilliseconds(5000) <= now) 
				{ 
					// Example: a payload queued at t = 0 s is discarded from t = 5 s on without
					// ever being shown.
					continue; 
				} 
 
				// show it..
				mActiveToastPage = new FPageToast(toast, false);
				FApp.HUD.PushPage(mActiveToastPage, true, false); 
				LastToastDisplayedOn = now; 
 
				// Send Analytics fact that toast was seen. 
				AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientSocialToastShown(FApp.MetaManager, toast.TriggerAccountSUID, toast.Type, toast.AnalyticString); 
			} 
		} 
 
		private void TryToEnqueue(FToastPayload newPayload) 
		{ 
			if (newPayload == null) 
			{ 
				return; 
			} 
 
			// Stamping at enqueue time makes the 5-second limit count the time spent waiting in
			// the queue.
			newPayload.TimeEnqueued = DateTime.Now; 
			mToastQueue.Enqueue(newPayload); 
 
			// ensure we at least show the first. 
			UpdateActiveToast(); 
		} 
 
		/// <summary> 
		/// This will show the toast in Game Message Log located in the top left of the core HUD. 
		/// </summary> 
		private void ShowToastAsIngameChat(FToastPayload toast) 
		{ 
			if (FApp.PageVisWorld == null) 
			{ 
				return; 
			} 
 
			FApp.PageVisWorld.AddToHistoryLog(toast.Text, false); 
		} 
 
		private FToastPayload CreatePresenceToast(ulong triggerAccountSUID, string username, NetworkProtocols.ePlayerPresence newPresence) 
		{ 
			// The localized text gets the spaced presence name; the raw enum name goes to
			// analytics.
			string friendlyPresence = FriendlyPresenceName(newPresence); 
 
			return new FToastPayload(triggerAccountSUID, NetworkProtocols.eToastType.PresenceChanged, FLoc.Format("Toasts.PresenceChanged", username, friendlyPresence), newPresence.ToString()); 
		} 
 
		/// <summary>
		/// Picks the card with the highest rarity DBID above the threshold and skips unknown card
		/// or rarity ids; the strict comparison keeps the first card on ties. Example: rarities 2,
		/// 5, 4 choose the rarity-5 card; rarities 1 and 3 give null.
		/// </summary>
		private FToastPayload CreateRarecardNotification(ulong triggerAccountSUID, string username, List<int> cardDBIDs) 
		{ 
			FSimProtoCard highestRarity = null; 
			FSimProtoCardRarity highestRarityDefinition = null; 
			int currentRarityDBID = 0; 
			foreach (int cardDBID in cardDBIDs) 
			{ 
				FSimProtoCard possibleCard = FSimProtoCardManager.GetProtoCardByDBID(cardDBID); 
				if (possibleCard == null) { continue; } 
 
				FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(possibleCard.Rarity); 
				if (rarity == null) { continue; } 
				if (rarity.DBID > cCardRarityThresholdDBID && currentRarityDBID < rarity.DBID) 
				{ 
					currentRarityDBID = rarity.DBID; 
					highestRarity = possibleCard; 
					highestRarityDefinition = rarity; 
				} 
			} 
 
			if (highestRarity == null) 
			{ 
				return null; 
			} 
 
			return new FToastPayload(triggerAccountSUID, NetworkProtocols.eToastType.RareCard, FLoc.Format("Toasts.RareCardEarned", username, highestRarityDefinition.ColorString, highestRarity.VisibleName()), highestRarity.VisibleName()); 
		} 
 
		private string FriendlyPresenceName(NetworkProtocols.ePlayerPresence presence) 
		{ 
			// PlayerPresence_InGame => InGame 
			string presenceString = presence.ToString(); 
			// IndexOf gives -1 when there is no underscore, so the +1 starts Substring at 0 and
			// keeps the whole name; PlayerPresence_InGame becomes InGame, then In Game.
			int indexOfPrefix = presenceString.IndexOf("_") + 1; 
			string inGame = presenceString.Substring(indexOfPrefix); 
			string friendlyPresenceString = AddSpacesToSentence(inGame); 
 
			return friendlyPresenceString; 
		} 
 
        #region taken from http://*/questions/7111195/add-blank-space-before-capital-letters-in-a-string 
        /// <summary>
        /// Adds a space before each uppercase letter after the first unless a space already
        /// precedes it, so ABC becomes A B C. The capacity is twice the length because each
        /// character gains at most one space.
        /// </summary>
        private string AddSpacesToSentence(string text) 
		{ 
			if (string.IsNullOrEmpty(text)) 
			{ 
				return string.Empty; 
			} 
 
			StringBuilder newText = new StringBuilder(text.Length * 2); 
			newText.Append(text[0]); 
			for (int i = 1; i < text.Length; i++) 
			{ 
				if (char.IsUpper(text[i])) 
				{ 
					if ((text[i - 1] != ' ')) 
					{ 
						newText.Append(' '); 
					} 
				} 
				newText.Append(text[i]); 
			} 
			return newText.ToString(); 
		} 
		#endregion 
 
		#region For Debug Page 
		/// <summary>
		/// Even i queues a presence toast with a random enum value and a random name; odd i queues
		/// a rare-card toast built from the first card of rarity DBID cCardRarityThresholdDBID. The
		/// account id is 0 for both.
		/// </summary>
		internal void QueueFakeToast(int amount) 
		{ 
			System.Random rng = new System.Random(); 
			int case_options = 0; 
			for (int i = 0; i < amount; i++) 
			{ 
				FToastPayload toast = null; 
				case_options = i % 2; 
				switch (case_options) 
				{ 
					case 0: 
						Array possible_events = Enum.GetValues(typeof(NetworkProtocols.ePlayerPresence)); 
						NetworkProtocols.ePlayerPresence presence = (NetworkProtocols.ePlayerPresence)possible_events.GetValue(rng.Next(possible_events.Length)); 
						string name = GenerateRandomString(rng); 
						toast = CreatePresenceToast(0, name, presence); 
						break; 
					case 1: 
						string username = GenerateRandomString(rng); 
						FSimProtoCard protocard = FSimProtoCardManager.GetProtoCardsByRarity(cCardRarityThresholdDBID).FirstOrDefault(); 
						if(protocard != null) 
							toast = CreateRarecardNotification(0, username, new List<int>() { protocard.DBID }); 
						break; 
				} 
				if (toast != null) 
					TryToEnqueue(toast); 
			} 
			UpdateActiveToast(); 
		} 
 
		/// <summary>
		/// The length is drawn from minLength to maxLength inclusive, hence the +1 on Next's
		/// exclusive upper bound; only that many buffer slots are filled and returned.
		/// </summary>
		private string GenerateRandomString(System.Random rng, int minLength = 5, int maxLength = 30) 
		{ 
			char[] text = new char[maxLength]; 
			const string allowedChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz#@$^*()"; 
			int randUserStrLen = allowedChars.Length; 
			int randomCharUsed = rng.Next(minLength, maxLength + 1); 
 
			for (int charUsed = 0; charUsed < randomCharUsed; charUsed++) 
			{ 
				text[charUsed] = allowedChars[rng.Next(randUserStrLen)]; 
			} 
 
			return new string(text, 0, randomCharUsed); 
		} 
		#endregion 
	} 
} 
