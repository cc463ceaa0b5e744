 
 
 
/// <summary>
/// Holds a tip's id, localization key and text; Initialize resets the key and text to empty.
/// </summary>
public class FTip { 
 
	public FTip(int id) { 
 Initialize(id); 
	} 
 
	 public int ID{ get; set; } 
	 public string Name{ get; set; } 
	 public string Details{ get; set; } 
 
	public void Initialize(int id) { 
 ID = id; 
  Name = string.Empty; 
 Details = string.Empty; 
	} 
} 
