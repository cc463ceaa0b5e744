using System.Linq; 
 
 
 
/// <summary>
/// Class representing an error message response from storage server. 
/// </summary>
public class FStorageServerResponseError { 
	/// <summary>
	/// Status code and message from an error reply by the storage server.
	/// </summary>
	public FStorageServerResponseError() {} 
	 public int Status { get; set; } 
	 public string Message { get; set; } 
} 
