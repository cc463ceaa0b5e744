/// <summary>
/// Adds plain settable data to the base item: two player colours, a relationship, a facing flag,
/// and a vanity ID and suffix.
/// </summary>
public class FGOTreeItemInterfaceGhost : FGOTreeItemInterface
{
    public UnityEngine.Color PlayerColor { get; set; }
    public UnityEngine.Color PlayerColorB { get; set; }
    public Relationship Relationship { get; set; }

    public bool IsLeftFacing { get; set; }
    public int CrystalVanityID { get; set; }
    public string VanitySuffix { get; set; }
}
