/*
 * Represents the outcome of validating a command as a reason string paired with a ValidityType,
 * with a fixed catalogue of static instances for the known outcomes. The full constructor fills a
 * static map from reason text to type as those instances are created, so the first registration of
 * a reason fixes its type for every later instance with the same text. Instances made by the
 * parameterless constructor or filled by BinRead carry only the reason and resolve their type
 * lazily from that map. Equality, hashing and the binary form all depend on the reason string
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BXPCoreUtil;

// ---------------------------------------------------------
// Classes
// ---------------------------------------------------------

// used to track the validity of a command
public sealed class FMetaCommandValidity : IEquatable<FMetaCommandValidity>, IBinReadWrite
{
    /// <summary>
    /// Written as the first byte of every binary record by BinWrite; BinRead consumes that byte
    /// before reading the reason string.
    /// </summary>
    private const byte cCurrentBinaryVersion = 0;

    /// <summary>
    /// Reason is the only member tagged as a data member, and the flag properties below are tagged
    /// to be ignored, so the type is not stored and must be re-derived from the reason.
    /// </summary>
    [DataMember]
    public string Reason { get; set; }
    /// <summary>
    /// Cached type; null until the full constructor sets it or GetValidityType first resolves it.
    /// </summary>
    private ValidityType? mType;
    /// <summary>
    /// Fallback for reasons never registered in the map, so an unknown reason read from binary data
    /// counts as an error.
    /// </summary>
    private const ValidityType DefaultValidityType = ValidityType.Error;
    /// <summary>
    /// Shared by all instances and keyed by reason text, holding the type registered first for each
    /// reason; it is filled while the static instances below are initialized.
    /// </summary>
    private static Dictionary<string, ValidityType> sTypeMap;

    /// <summary>
    /// Returns the cached type, or on first call looks the reason up in the shared map and caches
    /// either the hit or the Error default. Reason must be non-null at that point, since a
    /// Dictionary lookup rejects a null key. Example: an instance from the parameterless
    /// constructor given Reason "Blocked" resolves to OOS, because the static Blocked instance
    /// registered that text as OOS, while a reason never registered resolves to Error.
    /// </summary>
    public ValidityType GetValidityType()
    {
        // Only instances whose type was never set reach this lookup.
        if (!mType.HasValue)
        {
            ValidityType type;
            // This validity's hash has already been used so we can get the type easily
            if (sTypeMap.TryGetValue(Reason, out type))
            {
                mType = type;
            }
            else
            {
                // default
                mType = DefaultValidityType;
            }
        }

        return mType.Value;
    }

	/// <summary>
	/// Each flag compares against a single type, so an Unpredictable result reports false for all
	/// three.
	/// </summary>
	[IgnoreDataMember]
    public bool IsSuccess
    {
        get
        {
            return GetValidityType() == ValidityType.Success;
        }
    }
	
	[IgnoreDataMember]
	public bool IsOOS 
	{
		get 
		{
			return GetValidityType() == ValidityType.OOS;
		}
	}
	
	[IgnoreDataMember]
    public bool IsError
    {
        get 
        {
            return GetValidityType() == ValidityType.Error; 
        }
    }
    

    
    // ---------------------------------------------------------
    // static strings/creators - these are the full list of
    // failure reasons for a command
    public static FMetaCommandValidity Success = new FMetaCommandValidity("Success", ValidityType.Success); 
    /// <summary>
    /// Each static instance registers its reason in the shared map when the type is initialized,
    /// and those without an explicit type register as Error. Reason texts must stay distinct, since
    /// a repeated text would take the type of the first one declared.
    /// </summary>
    public static FMetaCommandValidity Unpredictable = new FMetaCommandValidity("Unpredictable", ValidityType.Unpredictable); 
    public static FMetaCommandValidity Blocked = new FMetaCommandValidity("Blocked", ValidityType.OOS);
    public static FMetaCommandValidity GenericError = new FMetaCommandValidity("GenericError");
	public static FMetaCommandValidity RestrictedCommand = new FMetaCommandValidity("Restricted Command", ValidityType.OOS); 
    public static FMetaCommandValidity NotPermitted = new FMetaCommandValidity("Not Permitted");
    public static readonly FMetaCommandValidity InternalError = new FMetaCommandValidity("InternalError", ValidityType.OOS);
    public static readonly FMetaCommandValidity TemporalError = new FMetaCommandValidity("Temporal Error", ValidityType.OOS);
    public static readonly FMetaCommandValidity TemporalOutOfOrder = new FMetaCommandValidity("Temporal Out Of Order", ValidityType.OOS);
    public static readonly FMetaCommandValidity OutOfSync = new FMetaCommandValidity("Out Of Sync"); 
    public static readonly FMetaCommandValidity UnknownCommand = new FMetaCommandValidity("Unknown Command");
    public static readonly FMetaCommandValidity UnknownMatch = new FMetaCommandValidity("Unknown Match");
    public static readonly FMetaCommandValidity UnknownParticipant = new FMetaCommandValidity("Unknown Participant"); 
    public static readonly FMetaCommandValidity InsufficientResources = new FMetaCommandValidity("Insufficient Resources"); 
	public static readonly FMetaCommandValidity UnexpectedPurchasePrice = new FMetaCommandValidity("Unexpected Purchase Price"); 
    public static readonly FMetaCommandValidity MissingParameters = new FMetaCommandValidity("Command Is Missing Required Parameters");
    public static readonly FMetaCommandValidity InvalidLevelInfo = new FMetaCommandValidity("Invalid Level Info");
    public static FMetaCommandValidity InvalidChallengeGroupInfo = new FMetaCommandValidity("Invalid Challenge Group Info");
    public static FMetaCommandValidity RewardAlreadyClaimed = new FMetaCommandValidity("Claim On One-Time Only Reward Again");
    public static FMetaCommandValidity EmptyChallengeCompletionRewardName = new FMetaCommandValidity("Empty Challenge Reward Name");
    public static readonly FMetaCommandValidity LockedCampaignLevel = new FMetaCommandValidity("Locked Campaign Level");
    public static readonly FMetaCommandValidity InvalidCampaignLevel = new FMetaCommandValidity("Invalid Campaign Level");
    public static readonly FMetaCommandValidity FailedSetAvatar = new FMetaCommandValidity("Avatar Set Failed");
    public static readonly FMetaCommandValidity InvalidAvatar = new FMetaCommandValidity("Invalid Avatar");
    public static readonly FMetaCommandValidity FailedSetCrystal = new FMetaCommandValidity("Crystal Set Failed");
    public static readonly FMetaCommandValidity InvalidCrystal = new FMetaCommandValidity("Invalid Crystal");
    public static readonly FMetaCommandValidity InvalidDeck = new FMetaCommandValidity("Invalid Deck");
    public static readonly FMetaCommandValidity InvalidVanityOption = new FMetaCommandValidity("Invalid Vanity Option");
    public static readonly FMetaCommandValidity EmptyDeckName = new FMetaCommandValidity("Empty Deck Name");
    public static readonly FMetaCommandValidity InvalidDeckName = new FMetaCommandValidity("Invalid Deck Name");
    public static readonly FMetaCommandValidity InvalidFaction = new FMetaCommandValidity("Invalid Faction"); 
    public static readonly FMetaCommandValidity InvalidCard = new FMetaCommandValidity("Invalid Card");
    public static readonly FMetaCommandValidity InvalidShard = new FMetaCommandValidity("Invalid Shard");
    public static readonly FMetaCommandValidity InvalidFusionStation = new FMetaCommandValidity("Invalid Fusion Station");
	public static readonly FMetaCommandValidity InvalidCraftingStation = new FMetaCommandValidity("Invalid Crafting Station");
	public static readonly FMetaCommandValidity InvalidQuestRedemption = new FMetaCommandValidity("Invalid Quest State for Redemption");
	public static readonly FMetaCommandValidity InvalidSeal = new FMetaCommandValidity("Invalid Card Rarity for Seal");
	public static readonly FMetaCommandValidity InvalidEgg = new FMetaCommandValidity("Invalid DBID for Egg");
	public static readonly FMetaCommandValidity InvalidCraftSlots = new FMetaCommandValidity("Invalid Craft Slots");
	public static readonly FMetaCommandValidity InvalidCraftData = new FMetaCommandValidity("Crafting requires a recipe or an egg to craft");
	public static readonly FMetaCommandValidity UnableToCraft = new FMetaCommandValidity("Crafting failed");
	public static readonly FMetaCommandValidity InvalidFastForwardSeconds = new FMetaCommandValidity("Invalid fast forward seconds.  Must be positive.");
    public static readonly FMetaCommandValidity InvalidPack = new FMetaCommandValidity("Invalid Pack");
    public static readonly FMetaCommandValidity InvalidRewardChest = new FMetaCommandValidity("Invalid Reward Chest");
    public static readonly FMetaCommandValidity InvalidRewardChestClaimTime = new FMetaCommandValidity("Invalid Reward Chest Claim Time");
    public static readonly FMetaCommandValidity InvalidPunchCardChest = new FMetaCommandValidity("Invalid Punch Card Chest");
    public static readonly FMetaCommandValidity InvalidPunchCardChestLevel = new FMetaCommandValidity("Invalid Punch Card Chest Level");
    public static readonly FMetaCommandValidity InvalidPunchCardChestClaimTime = new FMetaCommandValidity("Invalid Punch Card Chest Claim Time");
    public static readonly FMetaCommandValidity InvalidDuelChest = new FMetaCommandValidity("Invalid Duel Chest");
    public static readonly FMetaCommandValidity DuelChestIncomplete = new FMetaCommandValidity("Duel Chest Incomplete");
    public static readonly FMetaCommandValidity DuelChestCooldown = new FMetaCommandValidity("Duel Chest In Cooldown");
    public static readonly FMetaCommandValidity QuestAbandonCooldown = new FMetaCommandValidity("Too soon since last time a quest was abandoned.");
    public static readonly FMetaCommandValidity InvalidLevel = new FMetaCommandValidity("Invalid Level");
    public static readonly FMetaCommandValidity InsufficientCards = new FMetaCommandValidity("Insufficient Cards");
    public static readonly FMetaCommandValidity TooManyOfCard = new FMetaCommandValidity("Too Many Of Card");
    public static readonly FMetaCommandValidity TooManyOfPowerCard = new FMetaCommandValidity("Too Many Of Power Card");
    public static readonly FMetaCommandValidity TooManyOfSummonCard = new FMetaCommandValidity("Too Many Of Summon Card");
    public static readonly FMetaCommandValidity TooManyOfSpellCard = new FMetaCommandValidity("Too Many Of Spell Card");
    public static readonly FMetaCommandValidity TooManyOfHouseCard = new FMetaCommandValidity("Too Many Of House Card");
    public static readonly FMetaCommandValidity InvalidTimespan = new FMetaCommandValidity("Invalid Timespan");
    public static readonly FMetaCommandValidity InvalidLootTable = new FMetaCommandValidity("Invalid Loot Table");
    public static readonly FMetaCommandValidity NoSuchItem = new FMetaCommandValidity("Item Does Not Exist");
    public static readonly FMetaCommandValidity NotEnoughCapacity = new FMetaCommandValidity("Not Enough Capacity");
    public static readonly FMetaCommandValidity InsufficientPlayerLevel = new FMetaCommandValidity("Insufficient Player Level");
    public static readonly FMetaCommandValidity BuildoutNotGameReady = new FMetaCommandValidity("Buildout Not Game Ready");
    public static readonly FMetaCommandValidity DuplicateValue = new FMetaCommandValidity("Duplicate Value");
    public static readonly FMetaCommandValidity NotInArena = new FMetaCommandValidity("Not In Arena");
    public static readonly FMetaCommandValidity ReceiptInvalid = new FMetaCommandValidity("Receipt is not valid");
    public static readonly FMetaCommandValidity PurchaseAwardBlocked_AlreadyHaveGemPass = new FMetaCommandValidity("Cannot purchase a gem pass becuase player already has an active gem pass.");
    public static readonly FMetaCommandValidity PurchaseAwardBlocked_PackLimitReached = new FMetaCommandValidity("Cannot purchase pack because the player has already purchased the maximum limit of this pack.");
    public static readonly FMetaCommandValidity AccountNotWhitelistedForSandboxIAP = new FMetaCommandValidity("Account is not whitelisted for sandbox IAP");
    public static readonly FMetaCommandValidity ReceiptAlreadyUsed = new FMetaCommandValidity("Receipt is already used");
    public static readonly FMetaCommandValidity ReceiptErrorTryAgainLater = new FMetaCommandValidity("Error validaing receipt.  Try again later.");
	public static readonly FMetaCommandValidity GameCodeInvalid = new FMetaCommandValidity("Game code is not valid");
	public static readonly FMetaCommandValidity GameCodeAlreadyRedeemed = new FMetaCommandValidity("Game code has already been redeemed");
	public static readonly FMetaCommandValidity GameCodeExpired = new FMetaCommandValidity("Game code has expired");
	public static readonly FMetaCommandValidity GameCodeInactive = new FMetaCommandValidity("Game code is inactive");
	public static readonly FMetaCommandValidity GameCodeLimitReached = new FMetaCommandValidity("Game code redemption limit reached");
    public static readonly FMetaCommandValidity GameCodePackLimitReached = new FMetaCommandValidity("The pack for this game code has reached maximum purchases");
	public static readonly FMetaCommandValidity GameCodePackLocked = new FMetaCommandValidity("The pack for this game code is locked");
    public static readonly FMetaCommandValidity TooLong = new FMetaCommandValidity("Input too long");
    public static readonly FMetaCommandValidity RewardVideoError = new FMetaCommandValidity("RewardVideoError");
    public static readonly FMetaCommandValidity NoSteamID = new FMetaCommandValidity("No Steam ID");
    public static readonly FMetaCommandValidity InvalidSteamUser = new FMetaCommandValidity("Invalid Steam User");
	public static readonly FMetaCommandValidity SteamUserNotActiveOrTrusted = new FMetaCommandValidity("Steam user is not active or trusted.");
	
    // default
    public FMetaCommandValidity() {}
    
    // full constructor
    public FMetaCommandValidity(string reason, ValidityType type = ValidityType.Error)
    {
        // The type argument defaults to Error and only takes effect if this reason text has not
        // been registered yet.
        Reason = reason;
        
        // add to type map if it doesn't exist
        if (null == sTypeMap)
        {
            // Created on the first full-constructor call, which the first static instance below
            // triggers during type initialization.
            sTypeMap = new Dictionary<string, ValidityType>();
        }
        
        ValidityType origType;
        // First registration wins: constructing "Blocked" with type Error after static
        // initialization still yields OOS here, which keeps every instance sharing a reason
        // consistent with the map.
        if (sTypeMap.TryGetValue(reason, out origType))
        {
            type = origType; // use the pre-existing type instead of the new one!
        }
        else
        {
            sTypeMap[reason] = type;
        }
        
        // Caching here means constructed instances never consult the map in GetValidityType.
        mType = type;
    }

    /// <summary>
    /// Returns the reason text, which is null for a parameterless-constructed instance until a
    /// reason is set.
    /// </summary>
    public override string ToString()
    {
        return Reason;
    }

    // -----------------------------------------
    // overrides below are for equality compares

    public override int GetHashCode()
    {
        // The hash follows Reason alone to match Equals; a null reason hashes to 0.
        if (null == Reason)
        {
            return 0;
        }
        else
        {
            return Reason.GetHashCode();
        }
    }

    /// <summary>
    /// Two validities are equal when their reason strings match by ordinal comparison; the type is
    /// not compared. An instance with a null reason equals nothing through this method, not even
    /// another instance whose reason is null.
    /// </summary>
    public bool Equals(FMetaCommandValidity other)
    {
        if (other == null || Reason == null || !Reason.Equals(other.Reason))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Objects that are not validities become null through the as cast and so compare unequal.
    /// </summary>
    public override bool Equals(Object other)
    {
        return this.Equals(other as FMetaCommandValidity);
    }

    /// <summary>
    /// Reads the version byte and then the reason, always reporting success. Only the reason is
    /// restored, and an instance whose type was never set picks it up from the shared map on its
    /// next GetValidityType call.
    /// </summary>
    public bool BinRead(FBinReader reader)
    {
        byte version = reader.ReadByte();
        Reason = reader.ReadString();
        return true;
    }

    /// <summary>
    /// Writes the version byte and then the reason, substituting an empty string for null, so a
    /// null reason reads back as an empty string rather than null.
    /// </summary>
    public void BinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        if (Reason == null)
        {
            writer.Write("");
        }
        else
        {
            writer.Write(Reason);
        }
    }

    /// <summary>
    /// Handles nulls before delegating: two null references are equal, a single null side is
    /// unequal, and otherwise the reason strings are compared through Equals. Checking references
    /// first also makes an instance equal to itself even when its reason is null.
    /// </summary>
    public static bool operator == (FMetaCommandValidity obj1, FMetaCommandValidity obj2)
    {
        if (ReferenceEquals(obj1, obj2))
        {
            return true;
        }
        if (ReferenceEquals(obj1, null))
        {
            return false;
        }
        if (ReferenceEquals(obj2, null))
        {
            return false;
        }

        return obj1.Equals(obj2);
    }

    /// <summary>
    /// Mirrors the equality operator, giving the opposite result in each case.
    /// </summary>
    public static bool operator != (FMetaCommandValidity obj1, FMetaCommandValidity obj2)
    {
        if (ReferenceEquals(obj1, obj2))
        {
            return false;
        }
        if (ReferenceEquals(obj1, null))
        {
            return true;
        }
        if (ReferenceEquals(obj2, null))
        {
            return true;
        }

        return !obj1.Equals(obj2);
    }
}
