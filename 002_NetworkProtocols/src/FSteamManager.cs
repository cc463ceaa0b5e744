using Facepunch.Steamworks;  
using Facepunch.Steamworks.MicroTransactions; 
using UnityEngine; 
 
 
public partial class FSteamManager  { 
 
    bool mFirstInitDone = false; 
 
    static private Facepunch.Steamworks.MicroTransactions.AuthorizationResponse sMicroTransactionAuthResponse; 
 
    public FSteamManager() { 
    } 
 
    public Client SteamClient { get; set; } 
 
    /// <summary>
    /// Ready only when a client exists and reports itself valid.
    /// </summary>
    public bool IsReady {  
	    get {  
		    return SteamClient != null && SteamClient.IsValid;  
	    } 
    } 
     
    /// <summary>
    /// With Steam turned off in config this is always false, so callers never wait for a client.
    /// </summary>
    public bool WaitingForClient { 
	    get {  
		    if(FConfig.UseSteam == false) { 
			    return false; 
		    } 
		     
		    if(SteamClient == null) { 
			    return true; 
		    } 
		     
		    if(SteamClient.IsValid == false) { 
			    return true; 
		    } 
		     
		    return false; 
	    }		 
    } 
 
    /// <summary>
    /// A client that is still invalid after Update is shut down before Init is tried again.
    /// </summary>
    public void RecheckForSteam() { 
	    // If our steam client exists 
	    if(SteamClient != null) { 
		    // Try to update it to see if it is up and running 
		    SteamClient.Update(); 
		    // If it is valid we are good to go 
		    if(SteamClient.IsValid == true) { 
			    return; 
		    } 
		    // Otherwise we should shutdown to free resources etc 
		    else { 
			    Shutdown(); 
		    } 
	    }  
	    // If we don't already have a valid steam client then we
	    // should try to reinitialize it 
	    Init();	     
    } 
     
    /// <summary>
    /// True once a Steam client has started in this session.
    /// </summary>
    public static bool Initialized { get; private set; } 
 
    /// <summary>
    /// Starts the Steam client when Steam is turned on in config.
    /// </summary>
    public void Init() { 
	    if(FConfig.UseSteam == false) { 
		    return; 
	    } 
	    if(SteamClient == null) { 
		    SteamClient = new Client(FConfig.SteamAppId); 
	    } 
	    mFirstInitDone = true; 
	    Initialized = SteamClient.IsValid; 
    } 
 
    public void Shutdown() { 
	    if(SteamClient != null) { 
		    SteamClient.Dispose(); 
		    SteamClient = null; 
	    } 
	    Initialized = false; 
    } 
} 
