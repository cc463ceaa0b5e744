/*
 * Models one crafting station's runtime state: an idle slot that either completes a recipe
 * immediately or hatches an egg over a timed interval, then is collected back to idle. Instances
 * come from a prototype with a random seed, from a create change, from a database row, from XML or
 * from a versioned binary stream, and each of those paths has a matching writer or copier here.
 * Mutating methods such as StartCrafting, Update, Collected and ChangeEndTime fire
 * StateChangeEvent with an update change so listeners can mirror the new state. All timing uses
 * TimeWithServerOffset, which depends on the shared static ServerTimeOffset.
 */
using System;
using System.Data;
using System.Xml;
using TangoMeta;
using TangoSim;

public class FCraftingStation : IBinReadWrite
{
	#region constants

	/// <summary>
	/// Version stamped by BinWrite; BinRead reads CraftingSlot only from version 1, transaction IDs
	/// from 2, Rerolls and CollectSeed from 3 and CardDBID from 4, so a new field needs a bump here
	/// and a matching version-gated read.
	/// </summary>
	private const uint cCurrentBinaryVersion = 4;

	#endregion

	#region statics

	// time diff between the server and client system times
	public static TimeSpan ServerTimeOffset = TimeSpan.Zero;

	#endregion

	public FCraftingStation() {
	}

	/// <summary>
	/// Copies every data member, including the GUID and the prototype reference; event subscribers
	/// are not copied.
	/// </summary>
	public FCraftingStation(FCraftingStation other) {
		StationGUID			= other.StationGUID;
		State				= other.State;
		ProtoCraftingStation = other.ProtoCraftingStation;
		EndTime				= other.EndTime;
		RecipeDBID			= other.RecipeDBID;
		EggDBID				= other.EggDBID;
		CraftingSlot		= other.CraftingSlot;
		RecipeStartedTransactionID		= other.RecipeStartedTransactionID;
		RecipeCollectedTransactionID	= other.RecipeCollectedTransactionID;
		EggStartedTransactionID			= other.EggStartedTransactionID;
		EggAcceleratedTransactionID		= other.EggAcceleratedTransactionID;
		EggCollectedTransactionID		= other.EggCollectedTransactionID;
		Rerolls				= other.Rerolls;
		CollectSeed			= other.CollectSeed;
		Uses				= other.Uses;
		CardDBID			= other.CardDBID;
	}

	/// <summary>
	/// Produces a copy with a different identity, keeping all other state from the source.
	/// </summary>
	public FCraftingStation(FCraftingStation other, string newID)
		: this(other) {
		StationGUID = newID;
	}

	public FCraftingStation DeepCopy() {
		return new FCraftingStation(this);	// currently the ctor does a deep copy
	}

	/// <summary>
	/// Takes every data member except StationGUID and ProtoCraftingStation, so identity and
	/// prototype are kept; no change event is fired.
	/// </summary>
	public void Update(FCraftingStation other) {
		State = other.State;
		EndTime = other.EndTime;
		Uses				= other.Uses;
		RecipeDBID			= other.RecipeDBID;
		EggDBID				= other.EggDBID;
		CraftingSlot		= other.CraftingSlot;
		RecipeStartedTransactionID		= other.RecipeStartedTransactionID;
		RecipeCollectedTransactionID	= other.RecipeCollectedTransactionID;
		EggStartedTransactionID			= other.EggStartedTransactionID;
		EggAcceleratedTransactionID		= other.EggAcceleratedTransactionID;
		EggCollectedTransactionID		= other.EggCollectedTransactionID;
		Rerolls				= other.Rerolls;
		CollectSeed			= other.CollectSeed;
		CardDBID			= other.CardDBID;
	}

	/// <summary>
	/// Save item specific info.
	/// </summary>
	/// <param name="root">root node</param>
	public void SaveXml(XmlElement root) {
		// A station without a prototype writes nothing, because ProtoStation is the name LoadXml
		// needs to resolve it again.
		if (ProtoCraftingStation == null) return;

		XmlElement station = root.AddChild("CraftingStation", null,
			"StationGUID", StationGUID,
			"State", State.ToString(),
			"ProtoStation", ProtoCraftingStation.Name,
			"EndTime", EndTime,
			"Uses", Uses,
			"RecipeDBID",		RecipeDBID,
			"EggDBID",			EggDBID,
			"CraftingSlot",		CraftingSlot);

		// Transaction IDs are written only when set, so LoadXml's null default restores them as
		// null.
		if (RecipeStartedTransactionID != null) station.AddAttribute("RecipeStartedTransactionID", RecipeStartedTransactionID.ToString());
		if (RecipeCollectedTransactionID != null) station.AddAttribute("RecipeCollectedTransactionID", RecipeCollectedTransactionID.ToString());
		if (EggStartedTransactionID != null) station.AddAttribute("EggStartedTransactionID", EggStartedTransactionID.ToString());
		if (EggAcceleratedTransactionID != null) station.AddAttribute("EggAcceleratedTransactionID", EggAcceleratedTransactionID.ToString());
		if (EggCollectedTransactionID != null) station.AddAttribute("EggCollectedTransactionID", EggCollectedTransactionID.ToString());
		station.AddAttribute("Rerolls", Rerolls.ToString());
		station.AddAttribute("CollectSeed", CollectSeed.ToString());
		station.AddAttribute("CardDBID", CardDBID.ToString());
	}

	/// <summary>
	/// Restore item specific info. Don't return null, set id to string.Empty.
	/// </summary>
	/// <param name="root">root node</param>
	public void LoadXml(XmlElement root) {
		// The early returns below leave the object partly loaded: with a GUID but an unknown
		// prototype name, only StationGUID is changed.
		StationGUID = root.GetAttrib("StationGUID", string.Empty);
		if (string.IsNullOrEmpty(StationGUID)) return;

		string protoStationName = root.GetAttrib("ProtoStation", "");
		if (string.IsNullOrEmpty(protoStationName)) return;

		FProtoCraftingStation protoStation = FMeta.CraftingManager.GetProtoCraftingStation(protoStationName);
		if (protoStation == null) return;

		ProtoCraftingStation = protoStation;

		string state = root.GetAttrib("State", "");
		States stateResult = States.None;
		// An unrecognised or missing State string falls back to None, the idle state.
		if (FEnum.TryParse(state, ref stateResult)) {
			State = stateResult;
		} else {
			State = States.None;
		}

		// Missing attributes default to the current offset time and -1 for Uses and the id fields.
		EndTime		= root.GetAttrib("EndTime", TimeWithServerOffset());
		Uses		= root.GetAttrib("Uses", -1);
		RecipeDBID		= root.GetAttrib("RecipeDBID", -1);
		EggDBID			= root.GetAttrib("EggDBID", -1);
		CraftingSlot	= root.GetAttrib("CraftingSlot", -1);

		RecipeStartedTransactionID		= FCoreUtil.ConvertToNullable<UInt64>(root.GetAttrib("RecipeStartedTransactionID", null));
		RecipeCollectedTransactionID	= FCoreUtil.ConvertToNullable<UInt64>(root.GetAttrib("RecipeCollectedTransactionID", null));
		EggStartedTransactionID			= FCoreUtil.ConvertToNullable<UInt64>(root.GetAttrib("EggStartedTransactionID", null));
		EggAcceleratedTransactionID		= FCoreUtil.ConvertToNullable<UInt64>(root.GetAttrib("EggAcceleratedTransactionID", null));
		EggCollectedTransactionID	= FCoreUtil.ConvertToNullable<UInt64>(root.GetAttrib("EggCollectedTransactionID", null));
		Rerolls						= root.GetAttrib("Rerolls", (UInt64)0);
		CollectSeed					= root.GetAttrib("CollectSeed", (UInt64)0);
		CardDBID					= root.GetAttrib("CardDBID", -1);
	}

	/// <summary>
	/// For ordering sets.
	/// Use to specify spreadsheet order. Return 0 if you don't care.
	/// </summary>
	public int GetOrder() {
		// Stations without a prototype sort as 0.
		int order = 0;
		if (ProtoCraftingStation != null) order = ProtoCraftingStation.PanelOrder;
		return order;
	}

	#region public API/members follows

	public enum States {
		None,
		Crafting,
		Complete,
		Cancelled
	}

	public event System.Action<FMetaChange> StateChangeEvent;
	public event Action CraftingCompleteEvent;

	[Newtonsoft.Json.JsonProperty] public string StationGUID { get; protected set; }
	[Newtonsoft.Json.JsonProperty] public States State { get; protected set; }
	[Newtonsoft.Json.JsonIgnore] public FProtoCraftingStation ProtoCraftingStation { get; protected set; }
	[Newtonsoft.Json.JsonProperty] public DateTime EndTime { get; protected set; }
	[Newtonsoft.Json.JsonProperty] public int Uses { get; protected set; }
	[Newtonsoft.Json.JsonProperty] public int RecipeDBID { get; protected set; }
	[Newtonsoft.Json.JsonProperty] public int EggDBID { get; protected set; }
	[Newtonsoft.Json.JsonProperty] public int CraftingSlot { get; set; }
	[Newtonsoft.Json.JsonProperty] public UInt64? RecipeStartedTransactionID { get; set; }
	[Newtonsoft.Json.JsonProperty] public UInt64? RecipeCollectedTransactionID { get; set; }
	[Newtonsoft.Json.JsonProperty] public UInt64? EggStartedTransactionID { get; set; }
	[Newtonsoft.Json.JsonProperty] public UInt64? EggAcceleratedTransactionID { get; set; }
	[Newtonsoft.Json.JsonProperty] public UInt64? EggCollectedTransactionID { get; set; }
	[Newtonsoft.Json.JsonProperty] public UInt64 Rerolls { get; set; }
	[Newtonsoft.Json.JsonProperty] public UInt64 CollectSeed { get; set; }

	// which card was rewarded
	[Newtonsoft.Json.JsonProperty] public int CardDBID { get; set; }

	public bool Complete			{ get { return State == States.Complete; } }
	public bool ReadyToUse			{ get { return State == States.None; } }
	public bool IsCrafting			{ get { return State == States.Crafting; } }
	/// <summary>
	/// True once collectible, either already Complete or still Crafting with EndTime passed; unlike
	/// Update, this compares against DateTime.UtcNow without ServerTimeOffset.
	/// </summary>
	public bool IsReadyForCollect	{ get { return Complete || (IsCrafting && EndTime < DateTime.UtcNow); } }

	/// <summary>
	/// The GUID is drawn from the supplied FRandom, but CollectSeed comes from FRandom.Generic
	/// instead.
	/// </summary>
	public static FCraftingStation Create( FProtoCraftingStation protoStation, FRandom random )
	{
		Guid guid = random.NextGuid();

		FCraftingStation result = new FCraftingStation 
		{
			StationGUID			= guid.ToString(),
			State				= States.None,
			ProtoCraftingStation = protoStation,
			EndTime				= TimeWithServerOffset(),
			RecipeDBID			= -1,
			EggDBID				= -1,
			CraftingSlot		= -1,
			Uses				= protoStation.Uses,
			RecipeStartedTransactionID		= null,
			RecipeCollectedTransactionID	= null,
			EggStartedTransactionID			= null,
			EggAcceleratedTransactionID		= null,
			EggCollectedTransactionID		= null,
			Rerolls				= 0,
			CollectSeed			= FRandom.Generic.NextUInt32(),
			CardDBID			= -1
		};
		return result;
	}

	/// <summary>
	/// Accepts only Create changes and returns null for any other verb. Fills in a missing proto on
	/// the incoming object itself before copying it.
	/// </summary>
	public static FCraftingStation Create( FMetaChangeCraftingStation change ) {
		// Any verb other than Create is logged and rejected with null.
		if( change.Verb != MetaChangeVerb.Create ) {
			FCoreUtil.Warning( "FCraftingStation.Create passed an FMetaChangeCraftingStation object with Verb={0}", change.Verb );
			return null;
		}

		// Mutates the incoming change's station so the copy below carries the resolved prototype.
		if( change.CraftingStation != null && change.CraftingStation.ProtoCraftingStation == null ) {
			change.CraftingStation.ProtoCraftingStation = FMeta.CraftingManager.GetProtoCraftingStation( change.CraftingStationDBID );
		}
		return new FCraftingStation( change.CraftingStation );
	}

	/// <summary>
	/// Column types must match the unboxing casts exactly: Guid as a byte array, DBID as uint,
	/// State as byte and Rerolls and CollectSeed as uint, widened to UInt64 here; other boxed types
	/// throw InvalidCastException.
	/// </summary>
	public static FCraftingStation Create( System.Data.DataRow row ) {
		FCraftingStation result = new FCraftingStation();

		Guid id = new Guid((byte[])row["Guid"]);
		FProtoCraftingStation protoCraftingStation = FMeta.CraftingManager.GetProtoCraftingStation( (uint)row["DBID"] );
		result.StationGUID = id.ToString();
		result.State = (States)(byte)row["State"];
		result.EndTime = (DateTime)row["EndTime"];
		result.Uses = (int)row["Uses"];
		// Nullable columns map to -1 for ids and slot and to null for transaction IDs, matching
		// the defaults used elsewhere.
		result.RecipeDBID = row.IsNull("RecipeDBID")?	-1 : (int)row["RecipeDBID"];
		result.EggDBID = row.IsNull("EggDBID")?			-1 : (int)row["EggDBID"];
		result.CraftingSlot = row.IsNull("CraftingSlot")?-1 : (int)row["CraftingSlot"];
		result.ProtoCraftingStation = protoCraftingStation;
		if( row.IsNull("RecipeStartedTransactionID") )		{ result.RecipeStartedTransactionID = null; }		else { result.RecipeStartedTransactionID		= (UInt64)row["RecipeStartedTransactionID"]; }
		if( row.IsNull("RecipeCollectedTransactionID") )	{ result.RecipeCollectedTransactionID = null; }		else { result.RecipeCollectedTransactionID		= (UInt64)row["RecipeCollectedTransactionID"]; }
		if( row.IsNull("EggStartedTransactionID") )			{ result.EggStartedTransactionID = null; }			else { result.EggStartedTransactionID			= (UInt64)row["EggStartedTransactionID"]; }
		if( row.IsNull("EggAcceleratedTransactionID") )		{ result.EggAcceleratedTransactionID = null; }		else { result.EggAcceleratedTransactionID		= (UInt64)row["EggAcceleratedTransactionID"]; }
		if( row.IsNull("EggCollectedTransactionID") )		{ result.EggCollectedTransactionID = null; }		else { result.EggCollectedTransactionID			= (UInt64)row["EggCollectedTransactionID"]; }
		result.Rerolls = (uint)row["Rerolls"];
		result.CollectSeed = (uint)row["CollectSeed"];
		if ( row.IsNull("CardDBID"))		 { result.CardDBID = -1; }				else { result.CardDBID			= (int)  row["CardDBID"]; }
		return result;
	}

	/// <summary>
	/// Estimated server time used for every EndTime set and compared here.
	/// </summary>
	public static DateTime TimeWithServerOffset() {

		DateTime theTime = DateTime.UtcNow;
		return (theTime.ToUniversalTime() - ServerTimeOffset).ToUniversalTime();
	}

	/// <summary>
	/// The Crafting-to-Complete transition happens only when this runs; it fires the state change
	/// first, then CraftingCompleteEvent.
	/// </summary>
	public void Update() {
		if( IsCrafting == false )
			return;
		TimeSpan timeLeft = EndTime - TimeWithServerOffset();
		if( timeLeft <= TimeSpan.Zero ) {
			State = States.Complete;
			FireStateChangeEvent( FMetaChangeCraftingStation.CreateUpdate( this ) );
			if( CraftingCompleteEvent != null)
				CraftingCompleteEvent();
		}
	}

	/// <summary>
	/// Clamped at zero, so an EndTime 90 seconds ahead gives 90 and one already passed gives 0.
	/// </summary>
	public double GetSecondsRemaining() {
		TimeSpan timeLeft = EndTime - TimeWithServerOffset();
		if( timeLeft <= TimeSpan.Zero )
			return 0;
		return timeLeft.TotalSeconds;
	}

	/// <summary>
	/// Returns to None; only an egg job, with RecipeDBID at -1 and EggDBID set, clears its slot,
	/// egg and card and draws a fresh CollectSeed, while recipe fields are left as they were.
	/// </summary>
	public void Collected(FRandom random ) {
		State = States.None;
		if( RecipeDBID == -1 && EggDBID != -1 ) {
			CraftingSlot		= -1;
			EggDBID				= -1;
			CardDBID			= -1;
			CollectSeed			= random.NextUInt32();
		}

		// Uses of 0 or -1 are left unchanged, so they never drop further.
		if( Uses > 0 ) {
			Uses--;
		}

		FireStateChangeEvent( FMetaChangeCraftingStation.CreateUpdate( this ) );
	}

	/// <summary>
	/// Recipes finish at once, so this path sets State to Complete and leaves EndTime untouched.
	/// </summary>
	public bool StartCrafting( FProtoRecipe recipe, FSimProtoCard card, int craftingSlot, UInt64 transactionID ) {
		if( recipe == null ) return false;
		if( recipe.SpecificCard ) {
			// The card's rarity must be one below SpecificRarity; for example, a card of rarity 2
			// passes only when SpecificRarity is 3.
			if( card == null || !card.UseableInPlayerDecks || ( card.Rarity + 1 ) != recipe.SpecificRarity ) return false;
		}
		
		// Card checks run before the idle check, so a busy station can reject for either reason.
		if( ReadyToUse == false ) return false;

		State = States.Complete; // recipes don't take time
		RecipeDBID = (int)recipe.DBID;
		EggDBID = -1;
		CardDBID = card != null ? card.DBID : -1;
		// On QuickReward stations CraftingSlot keeps its previous value; ProtoCraftingStation must
		// be set or this throws.
		if ( ProtoCraftingStation.QuickReward == false) {
			CraftingSlot = craftingSlot;
		}

		// Starting a recipe clears all egg transaction IDs and the recipe collected ID.
		RecipeStartedTransactionID		= transactionID;
		RecipeCollectedTransactionID	= null;
		EggStartedTransactionID			= null;
		EggAcceleratedTransactionID		= null;
		EggCollectedTransactionID		= null;

		FireStateChangeEvent( FMetaChangeCraftingStation.CreateUpdate( this ) );
		return true;
	}

	/// <summary>
	/// Egg jobs are timed: State becomes Crafting and Update later flips it to Complete.
	/// </summary>
	public bool StartCrafting( FProtoEgg egg, FSimProtoCard card, int craftingSlot, UInt64 transactionID ) {
		if( egg == null ) return false;
		if( egg.SpecificCard ) {
			if( card == null || !card.UseableInPlayerDecks ) return false;
		}

		if( ReadyToUse == false ) return false;

		// The TimeSpan arguments are hours, minutes and seconds, so a HatchTimeInSeconds of 3600
		// sets EndTime one hour ahead.
		EndTime = TimeWithServerOffset() + new TimeSpan( 0, 0, egg.HatchTimeInSeconds );
		State = States.Crafting;
		RecipeDBID = -1;
		EggDBID = (int)egg.DBID;
		CardDBID = card != null ? card.DBID : -1;
		CraftingSlot = craftingSlot;

		// Only egg transaction IDs are reset; recipe transaction IDs are kept.
		EggStartedTransactionID			= transactionID;
		EggAcceleratedTransactionID		= null;
		EggCollectedTransactionID		= null;

		FireStateChangeEvent( FMetaChangeCraftingStation.CreateUpdate( this ) );
		return true;
	}

	/// <summary>
	/// Negative values are ignored; zero puts EndTime at now, so the next Update completes a
	/// crafting job, and State itself is not changed here.
	/// </summary>
	public void ChangeEndTime(int totalSeconds) {
		if(totalSeconds < 0)
			return;
		EndTime = TimeWithServerOffset() + new TimeSpan(0, 0, totalSeconds);
		FireStateChangeEvent( FMetaChangeCraftingStation.CreateUpdate( this ) );
	}

	/// <summary>
	/// Reseeds only when the seed is zero and a generator is given.
	/// </summary>
	public void CheckCollectSeed( FRandom rand ) {
		if( rand != null && CollectSeed == 0 ) {
			CollectSeed = (UInt64)rand.NextInt();
			FireStateChangeEvent( FMetaChangeCraftingStation.CreateUpdate( this ) );
		}
	}

	protected void FireStateChangeEvent( FMetaChange change ) {

		// The null check covers the case where no listeners are attached.
		if ( this.StateChangeEvent != null ) {
			StateChangeEvent( change );
		}
	}

	/// <summary>
	/// Because the second offset-time read is not earlier than the first, Update sees no time left
	/// and completes a Crafting job; other states keep their State and only EndTime moves.
	/// </summary>
	public void CompleteCrafting() {
		EndTime = TimeWithServerOffset();
		Update();
	}

	public bool FastForwardCrafting( int seconds, UInt64 transactionID ) {

		// the crafting station state must reflect the fast forward immediately, before the server callback arrives
		TimeSpan roundingFactor = new TimeSpan(0, 0, 1);

		// Setting EndTime one second in the past keeps timeLeft strictly negative despite clock
		// resolution, so Update completes the job.
		EndTime = TimeWithServerOffset().Subtract(roundingFactor);

		EggAcceleratedTransactionID		= transactionID;

		// Listeners get this change before Update fires its own, so a completed fast forward
		// raises two state changes.
		FireStateChangeEvent( FMetaChangeCraftingStation.CreateUpdate( this ) );
		Update();

		// Only a station that was not Crafting stays short of Complete here; the error is logged
		// but true is still returned.
		if( State != States.Complete ) {
			TimeSpan timeLeft = EndTime - TimeWithServerOffset();
			TimeSpan timeLeftUT = EndTime - TimeWithServerOffset();
			FCoreUtil.Error( "FastForwardCrafting should fast forward until completion - time left = " + timeLeft.TotalMilliseconds + "  universal time left = " + timeLeftUT.TotalMilliseconds );
		}

		return true;
	}

	public int GetCraftingFastForwardGemCost( FPlayerMeta playerMeta, int ffSeconds, bool doPrint = false ) {
		// default
		float gemsPerMinute = 10;

		// get the game var value
		if( FMeta.GameVariables != null && FMeta.GameVariables.GemsPerMinute > 0 ) {
			gemsPerMinute = FMeta.GameVariables.GemsPerMinute;
		}

		// override with the a/b testing variant
		decimal gemMinuteCost = (decimal)gemsPerMinute;
		if( playerMeta != null ) {
			FExperimentVariant variant = playerMeta.GetExperimentVariant( "GemSkipCostPerMinute" );
			if( variant != null ) {
				variant.GetVariantValue( out gemMinuteCost, gemMinuteCost );
			}
		}

		// calculate the gem cost
		decimal minutes = Decimal.Ceiling( (decimal)ffSeconds / 60.0m );
		// Minutes round up first, then the total rounds up; for example, 61 seconds at 10 gems per
		// minute is 2 minutes and 20 gems, and 2.5 per minute gives 5 gems.
		int gemCost = (int)Decimal.Ceiling( minutes * gemMinuteCost );

		// possibly print out some stuff
		if (doPrint) {
			FCoreUtil.Log( "GetCraftingFastForwardGemCost - minutes = " + minutes + " gems = " + gemCost + "  GemSkip info = " + gemMinuteCost );
		}

		return gemCost;
	}

	public bool CanCraftRecipe(FProtoRecipe recipe) {
		if( ProtoCraftingStation == null ) return false;
		if( ProtoCraftingStation.Recipes == null || ProtoCraftingStation.Recipes.Count <= 0 ) return false;
		// Matches the recipe against the prototype's values with ==.
		foreach( var index in ProtoCraftingStation.Recipes ) {
			if( index.Value == recipe ) return true;
		}
		return false;
	}

	/// <summary>
	/// error is assigned on every path, empty on success, so callers can show it directly.
	/// </summary>
	public bool CanCraftEgg( FProtoEgg egg, out string error ) {
		if( ProtoCraftingStation == null ) {
			error = "No crafting station";
			return false;
		}
		if( ProtoCraftingStation.Eggs == null || ProtoCraftingStation.Eggs.Count <= 0 ) {
			error = "Crafting station can't craft any eggs";
			return false;
		}
		foreach( var index in ProtoCraftingStation.Eggs ) {
			if( index.Value == egg ) {
				error = string.Empty;
				return true;
			}
		}
		error = string.Format( "Crafting station can't craft eggs of type '{0}'", egg.Name );
		return false;
	}

	public string GetLootTable() {
		// A recipe id takes precedence over an egg id; an empty string means no job or an unknown
		// prototype.
		if( RecipeDBID >= 0 ) {
			FProtoRecipe recipe = FMeta.CraftingManager.GetProtoRecipeByDBID( RecipeDBID );
			if( recipe == null ) return string.Empty;
			return recipe.LootTable;
		}
		else if( EggDBID >= 0 ) {
			FProtoEgg egg = FMeta.CraftingManager.GetProtoEggByDBID( EggDBID );
			if( egg == null ) return string.Empty;
			return egg.LootTable;
		}
		return string.Empty;
	}

	public bool UsesSpecificCard() {
		// Only the egg path is checked, so a recipe job returns false even when its recipe has
		// SpecificCard set.
		if( EggDBID >= 0 ) {
			FProtoEgg egg = FMeta.CraftingManager.GetProtoEggByDBID( EggDBID );
			if( egg == null ) return false;
			return egg.SpecificCard;
		}
		return false;
	}

	public FSimProtoCard GetProtoCard() {
		// Returns a card only for specific-card eggs whose card exists and is usable in player
		// decks.
		if( UsesSpecificCard() == false )
			return null;

		FSimProtoCard specificCard = FSimProtoCardManager.GetProtoCardByDBID( CardDBID );
		if ( specificCard == null || !specificCard.UseableInPlayerDecks)
			return null;

		return specificCard;
	}

	#endregion

	public bool BinRead( FBinReader reader ) {
		// Fields are read in BinWrite's order; fields newer than the stored version are not read
		// and keep their current values.
		uint version = reader.ReadUInt();
		Guid guid = reader.ReadGuid();
		StationGUID = guid.ToString();
		States state;
		// The only failure return, reached after StationGUID is already overwritten.
		if( !reader.ReadUnremappedEnumFromInt( out state, States.None ) )
			return false;
		
		State = state;
		uint ProtoCraftingStationDBID = reader.ReadUInt();
		// The lookup result is not checked here, so an unknown DBID leaves ProtoCraftingStation as
		// the manager returns it.
		ProtoCraftingStation = FMeta.CraftingManager.GetProtoCraftingStation( ProtoCraftingStationDBID );
		EndTime = reader.ReadDateTime();
		Uses = reader.ReadInt();
		RecipeDBID = reader.ReadInt();
		EggDBID = reader.ReadInt();
		if ( version >= 1 ) {
			CraftingSlot = reader.ReadInt();
		}
		if( version >= 2 ) {
			RecipeStartedTransactionID = reader.ReadNullableUInt64();
			RecipeCollectedTransactionID = reader.ReadNullableUInt64();
			EggStartedTransactionID = reader.ReadNullableUInt64();
			EggAcceleratedTransactionID = reader.ReadNullableUInt64();
			EggCollectedTransactionID = reader.ReadNullableUInt64();
		}
		if( version >= 3 ) {
			Rerolls = reader.ReadUlong();
			CollectSeed = reader.ReadUlong();
		}
		if( version >= 4 ) {
			CardDBID = reader.ReadInt();
		}

		return true;
	}
	public void BinWrite( FBinWriter writer ) {
		// Every field is written at the current version, regardless of the version it was read
		// from.
		writer.Write( cCurrentBinaryVersion );
		// StationGUID must be a valid GUID string, or the Guid constructor throws before anything
		// else is written.
		Guid id = new Guid( StationGUID );
		// Zero stands in as the DBID when no prototype is set.
		uint stationDBID = 0;
		if( ProtoCraftingStation != null ) {
			stationDBID = ProtoCraftingStation.DBID;
		}
		writer.Write( id );
		writer.Write( (int)State );
		writer.Write( stationDBID );
		writer.Write( EndTime );
		writer.Write( Uses );
		writer.Write( RecipeDBID );
		writer.Write( EggDBID );
		writer.Write( CraftingSlot );
		writer.WriteNullableUInt64( RecipeStartedTransactionID );
		writer.WriteNullableUInt64( RecipeCollectedTransactionID );
		writer.WriteNullableUInt64( EggStartedTransactionID );
		writer.WriteNullableUInt64( EggAcceleratedTransactionID );
		writer.WriteNullableUInt64( EggCollectedTransactionID );
		writer.Write( Rerolls );
		writer.Write( CollectSeed );
		writer.Write( CardDBID );
	}
}
