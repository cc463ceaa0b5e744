using System;


/// <summary>
/// Persona data; an id equal to the all-zero GUID string counts as empty.
/// </summary>
public class FPersona
{        
    protected static string Empty;

    static FPersona()
    {
        // Initialize a string that represents an empty PersonaId.
        Empty = Guid.Empty.ToString();
    }

    public string PersonaId { get { return this.personaId; } }
    public string Username { get { return this.name; } }

    public string personaId { get; set; }
    public string profileId { get; set; }
    public string providerId { get; set; }
    public string providerTypeId { get; set; }
    public string name { get; set; }
    public string avatarUrl { get; set; }
    public string createDate { get; set; }

    public Guid GetGuid()
    {
        // Throws if personaId is null or not in GUID format.
        return new Guid(this.personaId);
    }

    public bool IsEmpty()
    {
        // Check if the personaId is an empty string
        return personaId == Empty;
    }
}
