/*
 * Describes one crafting option by its mode and station prototype ID. At construction it resolves
 * the player's station for that prototype, then that station's prototype, then the prototype's
 * first recipe and first egg. Each lookup needs the one before it, so a missing player meta or
 * station leaves every later property null and every state flag false. Create turns an int into a
 * mode and maps it to a fixed station prototype ID.
 */
using UnityEngine;

using SimpleJSON;

using TangoSim;
using TangoMeta;

using TangoMetaShared;

public class FCraftingItem
{

    public uint CraftingStationDBID { get; protected set;}

    /// <summary>
    /// The station is looked up only once, here. The state properties below read that stored
    /// station's flags each time they are called.
    /// </summary>
    public FCraftingItem(CraftMode _mode, uint _stationDBID)
    {
        Mode = _mode;
        CraftingStationDBID = _stationDBID;

        FPlayerMeta playerMeta = FApp.PlayerMeta;
        if (playerMeta != null)
        {
            CraftingStation = playerMeta.GetCraftingStationByProtoID(_stationDBID);
        }

        if (CraftingStation != null)
        {
            ProtoCraftingStation = CraftingStation.ProtoCraftingStation;
        }

        if (ProtoCraftingStation != null)
        {
            ProtoRecipe = ProtoCraftingStation.GetFirstProtoRecipe();
        }

        if (ProtoCraftingStation != null)
        {
            ProtoEgg = ProtoCraftingStation.GetFirstProtoEgg();
        }
    }

    public FCraftingStation CraftingStation { get; protected set; }
    public FProtoCraftingStation ProtoCraftingStation { get; protected set; }
    public FProtoRecipe ProtoRecipe { get; protected set; }
    public FProtoEgg ProtoEgg { get; protected set; }
    public CraftMode Mode { get; protected set; }
	
    public bool HasStation { get { return CraftingStation != null; } }
    public bool IsCrafting { get { return CraftingStation != null && CraftingStation.IsCrafting; } }
    public bool IsComplete { get { return CraftingStation != null && CraftingStation.Complete; } }
    public bool ReadyToUse { get { return CraftingStation != null && CraftingStation.ReadyToUse; } }

    /// <summary>
    /// True for every generic and specific card mode, CardNone through SpecificCardLegendary. Every
    /// other mode, including the ink modes, returns false.
    /// </summary>
    public bool IsItemCard()
    {
        switch (Mode)
        {
            case CraftMode.CardNone:
            case CraftMode.CardBasic:
            case CraftMode.CardRare:
            case CraftMode.CardFantastic:
            case CraftMode.CardEpic:
            case CraftMode.CardLegendary:
            case CraftMode.SpecificCardBasic:
            case CraftMode.SpecificCardRare:
            case CraftMode.SpecificCardFantastic:
            case CraftMode.SpecificCardEpic:
            case CraftMode.SpecificCardLegendary:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// True only for the five ink modes. Card modes and any other mode return false.
    /// </summary>
    public bool IsItemInk()
    {
        switch (Mode)
        {
            case CraftMode.InkNone:
            case CraftMode.InkRare:
            case CraftMode.InkFantastic:
            case CraftMode.InkEpic:
            case CraftMode.InkLegendary:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// The int is cast straight to CraftMode, so it must use that enum's values. Modes not listed,
    /// such as CardNone and all the ink modes, keep station prototype ID 0.
    /// </summary>
    public static FCraftingItem Create(int rarity)
    {

        CraftMode rMode = (CraftMode)rarity;
        uint stationProtoID = 0;
        switch(rMode)
        {
            case CraftMode.CardBasic:
                stationProtoID = 14;
                break;
            case CraftMode.CardRare:
                stationProtoID = 20;
                break;
            case CraftMode.CardFantastic:
                stationProtoID = 22;
                break;
            case CraftMode.CardEpic:
                stationProtoID = 24;
                break;
            case CraftMode.CardLegendary:
                stationProtoID = 26;
                break;
            case CraftMode.SpecificCardBasic:
                stationProtoID = 29;
                break;
            case CraftMode.SpecificCardRare:
                stationProtoID = 30;
                break;
            case CraftMode.SpecificCardFantastic:
                stationProtoID = 31;
                break;
            case CraftMode.SpecificCardEpic:
                stationProtoID = 32;
                break;
            case CraftMode.SpecificCardLegendary:
                stationProtoID = 33;
                break;

        }
        return new FCraftingItem(rMode, stationProtoID);
    }

}
