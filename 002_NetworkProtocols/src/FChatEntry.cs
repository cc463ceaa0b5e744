/// <summary>
/// Holds one chat line: the sender's user name and the message text.
/// </summary>
public class FChatEntry
{
	public string UserName;
	public string Message;
	
	public FChatEntry()
	{
	}
	
	public FChatEntry(string userName, string message)
	{
		this.UserName = userName;
		this.Message = message;
	}
}
