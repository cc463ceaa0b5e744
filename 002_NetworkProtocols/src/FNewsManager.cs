/*
 * Keeps static news state fetched from the meta server. Once a socket exists, a news request is
 * sent unless news is already initialized or the connection supports the hack meta game list. Init
 * takes the response, fills the document list, sets the unread flag and may update the password
 * reset URL.
 */
using System;
using System.Collections.Generic;
using TangoMeta.Messages;


public class FNewsManager {

	public static bool mHasNews = false;
	public static bool mShowedNews = false;

	protected static bool mInitialized = false;

	protected static List<FNewsDocument> mNewsDocuments = new List<FNewsDocument>();

	public static void OnHaveSocket()
	{
		SendRequestGetNews();
	}
			
	public static void SendRequestGetNews() {
		if (FApp.MetaConnection.SupportsHackMetaGameList) {
			return;
		}
		if ( !mInitialized ) {
			TangoMeta.Messages.RequestGetNews requestGetNews = new TangoMeta.Messages.RequestGetNews();
			FApp.MetaConnection.SendMessageToServer( requestGetNews );
		}
	}

	public static void Init( ResponseGetNews response ) {
		mInitialized = true;
		
		if ( response != null ) {
			for( int i = 0; i < response.NewsDocuments.Count; ++i ) {
				// Each document is inserted at the front, so the list ends up in reverse response
				// order, ahead of anything already held.
				mNewsDocuments.Insert( 0, response.NewsDocuments[ i ] );
				mHasNews = true;
				mShowedNews = false;
			}
			
			// News stays unread only when some document ID exceeds the player's last seen ID. For
			// example, IDs 3 and 5 with a last seen ID of 5 clear the flag.
			if( mHasNews && GetMaxNewsDocumentID() <= FApp.PlayerData.LastSeenNewsDocumentID ) {
				mHasNews = false;
			}
			
			if (!String.IsNullOrEmpty(response.PasswordResetURL)) {
				FConfig.PasswordResetURL = response.PasswordResetURL;
			}
		}
		
	}

	public static int GetNumNewsDocuments()	{
		if ( mNewsDocuments != null ) {
			return mNewsDocuments.Count;
		}
		
		return 0;
	}

	public static FNewsDocument GetNewsDocument( int itemIndex )	{
		if ( mNewsDocuments != null && itemIndex >= 0 && itemIndex < mNewsDocuments.Count ) {
			return mNewsDocuments[ itemIndex ];
		}
		
		return null;
	}
	

	/// <summary>
	/// Returns -1 when there are no documents, which is at or below any nonnegative last seen ID.
	/// </summary>
	public static int GetMaxNewsDocumentID()	{
		int max = -1;
		if ( mNewsDocuments != null ) {

			for( int i = 0; i < mNewsDocuments.Count; ++i ) {
				if ( mNewsDocuments[i].NewsDocumentID > max ) {
					max = mNewsDocuments[i].NewsDocumentID;
				}
			}
		}
		
		return max; 
	}
}
