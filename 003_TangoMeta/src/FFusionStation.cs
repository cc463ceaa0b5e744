/*
 * Tracks one fusion station through a cycle. StartFusion moves it from None to Fusing, with an end
 * time taken from the rarity's FusionSeconds. Update moves it to Complete once that time has
 * passed. Collected returns it to None and uses up one of its Uses. Each of these steps raises
 * StateChangeEvent with an update change built from the station, and completion also raises
 * FusionCompleteEvent. A station is built from a prototype with a random GUID, from a Create
 * meta-change, or from a database row. It is saved either as XML attributes or as a binary layout
 * that stores the prototype and shard by DBID.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using TangoMeta;
using TangoSim;

public class FFusionStation : IBinReadWrite
{
	public enum States
	{
		None = 0,
		Fusing = 1,
		Complete = 2
	}

	public string StationGUID { get; protected set; }
	public States State { get; protected set; }
	public FProtoFusionStation ProtoFusionStation { get; protected set; }
	public DateTime EndTime { get; protected set; }
	public string ShardName { get; protected set; }
	public int Uses { get; protected set; }
	/// <summary>
	/// Complete and FusionComplete test the same state and always agree.
	/// </summary>
	public bool Complete { get { return (this.State == States.Complete); } }
	public bool ReadyToUse { get { return (this.State == States.None); } }
	public bool FusionComplete { get { return (this.State == States.Complete); } }
	public bool IsFusing { get { return (this.State == States.Fusing); } }

	/// <summary>
	/// BinWrite writes this first. BinRead reads it back but does not branch on it.
	/// </summary>
	private const uint cCurrentVersion = 0;

	public static FFusionStation Create(FProtoFusionStation protoStation, FRandom random)
	{
		// The GUID comes from the supplied FRandom, so the same generator state yields the same
		// id.
		var guid = random.NextGuid();
		var station = new FFusionStation
		{
			StationGUID = guid.ToString(),
			State = States.None,
			ProtoFusionStation = protoStation,
			EndTime = DateTime.UtcNow,
			ShardName = "",
			Uses = protoStation.Uses
		};

		return station;
	}

	/// <summary>
	/// Only Create changes are accepted here; any other verb logs a warning and yields null.
	/// </summary>
	public static FFusionStation Create(FMetaChangeFusionStation change)
	{
		if (change.Verb != MetaChangeVerb.Create)
		{
			FCoreUtil.Warning("FFusionStation.Create passed an FMetaChangeFusionStation object with Verb={0}", change.Verb);
			return null;
		}

		return new FFusionStation(change.FusionStation);
	}

	/// <summary>
	/// The Guid column must be a 16-byte array. DBID, State and Uses are unboxed directly, so the
	/// column types must match (uint, byte, int) or the cast throws.
	/// </summary>
	public static FFusionStation Create(DataRow row)
	{
		var station = new FFusionStation();

		var guid = new Guid((byte[])row["Guid"]);
	    int shardDBID = (int)row["ShardDBID"];
	    string shard_name = null;

	    // ShardName stays null when ShardDBID is zero, negative or unknown.
	    if (shardDBID > 0)
	    {
	        FSimProtoCard shard = FSimProtoCardManager.GetProtoCardByDBID(shardDBID);
	        if (shard != null)
	        {
	            shard_name = shard.Name;
	        }
	    }


        FProtoFusionStation proto_station = FMeta.FusionManager.GetProtoStation((uint)row["DBID"]);

	    station.StationGUID = guid.ToString();
		station.State = (States)(byte)row["State"];
		station.EndTime = (DateTime)row["EndTime"];
		station.Uses = (int)row["Uses"];
	    station.ShardName = shard_name;
	    station.ProtoFusionStation = proto_station;

		return station;
	}

	public FFusionStation()
	{
	}

	/// <summary>
	/// Copies values only. The prototype object is shared, and the new instance has no event
	/// subscribers.
	/// </summary>
	public FFusionStation(FFusionStation other)
	{
		this.StationGUID = other.StationGUID;
		this.State = other.State;
		this.ProtoFusionStation = other.ProtoFusionStation;
		this.EndTime = other.EndTime;
		this.ShardName = other.ShardName;
		this.Uses = other.Uses;
	}

    /// <summary>
    /// Same copy as above, but under a different station id.
    /// </summary>
    public FFusionStation(FFusionStation other, string newID) : this(other)
    {
        this.StationGUID = newID;
    }

	public FFusionStation DeepCopy()
	{
		return new FFusionStation(this);
	}

	/// <summary>
	/// Refreshes the mutable fields only; the GUID and prototype are kept.
	/// </summary>
	public void Update(FFusionStation other)
	{
		this.State = other.State;
		this.EndTime = other.EndTime;
		this.ShardName = other.ShardName;
		this.Uses = other.Uses;
	}

	/// <summary>
	/// Writes nothing when there is no prototype. The prototype is stored by Name and a null
	/// ShardName as "".
	/// </summary>
	public void SaveXml(XmlElement root)
	{
		if (this.ProtoFusionStation == null)
		{
			return;
		}

		var shard_name = (this.ShardName == null) ? "" : this.ShardName;
		root.AddChild("FusionStation", null,
			"StationGUID", this.StationGUID,
			"State", this.State.ToString(),
			"ProtoStation", this.ProtoFusionStation.Name,
			"EndTime", this.EndTime,
			"ShardName", shard_name,
			"Uses", this.Uses
		);
	}

	/// <summary>
	/// Reads the attributes of the element it is given, while SaveXml adds a FusionStation child,
	/// so the caller must pass that child. Each early return leaves the later fields untouched,
	/// although StationGUID has already been assigned.
	/// </summary>
	public void LoadXml(XmlElement root)
	{
		StationGUID = root.GetAttrib("StationGUID", string.Empty);
		if (string.IsNullOrEmpty(StationGUID))
		{
			return;
		}

        var protoName = root.GetAttrib("ProtoStation", "");
		if (string.IsNullOrEmpty(protoName))
		{
			return;
		}

        var protoStation = FMeta.FusionManager.GetProtoStation(protoName);
		if (protoStation == null)
		{
			return;
		}
		ProtoFusionStation = protoStation;

		var stateString = root.GetAttrib("State", "");
		FFusionStation.States state = FFusionStation.States.None;
	    // An unparseable or missing State falls back to None.
	    if (FEnum.TryParse(stateString, out state)) {
	        State = state;
	    }
	    else {
	        State = States.None;
	    }

		// A missing EndTime becomes now, and a missing Uses becomes -1.
		EndTime = root.GetAttrib("EndTime", DateTime.UtcNow);
		ShardName = root.GetAttrib("ShardName", ShardName);
		Uses = root.GetAttrib("Uses", -1);
	}

	/// <summary>
	/// Any failed check returns false with nothing changed. The rarity must be non-null, the
	/// station idle and the shard name a known card.
	/// </summary>
	public bool StartFusion(string shardName, FSimProtoCardRarity rarity)
	{
		if (rarity == null)
		{
			return false;
		}

		if (!ReadyToUse)
		{
			return false;
		}

		if (string.IsNullOrEmpty(shardName))
		{
			return false;
		}

		var shardProto = FSimProtoCardManager.GetProtoCard(shardName);
		if (shardProto == null)
		{
			return false;
		}

		// For example, FusionSeconds 3600 puts the end one hour from now.
		EndTime = DateTime.UtcNow.ToUniversalTime() + new TimeSpan(0, 0, rarity.FusionSeconds);
		ShardName = shardName;
		State = FFusionStation.States.Fusing;

		// Raised after all fields are set, so the change built from this station carries the new
		// state.
		FireStateChangeEvent(FMetaChangeFusionStation.CreateUpdate(this));

		return true;
	}

	/// <summary>
	/// Once Complete, later calls return early, so the events fire once per fusion.
	/// </summary>
	public void Update()
	{
		if (!IsFusing)
		{
			return;
		}

		// This is the time remaining, not the time elapsed; zero or negative means the end time
		// has been reached.
		TimeSpan elapsedTime = EndTime - DateTime.UtcNow;
		if (elapsedTime <= TimeSpan.Zero)
		{
			State = FFusionStation.States.Complete;

			FireStateChangeEvent(FMetaChangeFusionStation.CreateUpdate(this));

			// FusionCompleteEvent fires after StateChangeEvent.
			if (FusionCompleteEvent != null)
			{
				FusionCompleteEvent();
			}
		}
	}

	/// <summary>
	/// Makes no state check, so it resets a station from any state. Uses stops at 0, and -1 is left
	/// unchanged.
	/// </summary>
	public void Collected()
	{
		State = FFusionStation.States.None;
		ShardName = "";
		if (Uses > 0)
		{
			--Uses;
		}

		FireStateChangeEvent(FMetaChangeFusionStation.CreateUpdate(this));
	}

	/// <summary>
	/// EndTime is moved even when the station is not fusing, but only a fusing station completes.
	/// </summary>
	public void CompleteFusion()
	{
		EndTime = DateTime.UtcNow;
		Update();
	}

    /// <summary>
    /// Returns true whenever seconds is positive, even if the station is not fusing or still has
    /// time left.
    /// </summary>
    public bool FastForwardFusion(int seconds)
    {
        if (seconds <= 0)
        {
            return false;
        }

        var secondsTimeSpan = new TimeSpan(0, 0, seconds);
        EndTime = EndTime.Subtract(secondsTimeSpan);
        Update();
        return true;
    }

    /// <summary>
    /// The rate starts at GameVariables.GemsPerMinute when positive, otherwise 0. A
    /// GemSkipCostPerMinute experiment variant can override it, using that value as its default.
    /// </summary>
    public int GetFusionFastForwardGemCost(FPlayerMeta playerMeta)
    {
        float gemsPerMinute = 0.0f;

        if (FMeta.GameVariables != null && FMeta.GameVariables.GemsPerMinute > 0)
        {
            gemsPerMinute = FMeta.GameVariables.GemsPerMinute;
        }

        if (playerMeta != null)
        {
            FExperimentVariant gemSkipCostTest = playerMeta.GetExperimentVariant("GemSkipCostPerMinute");
            if (gemSkipCostTest != null)
            {
                gemSkipCostTest.GetVariantValue<float>(out gemsPerMinute, gemsPerMinute);
            }
        }

        //round timespan up the closest minute, then convert into price and round up closest gem
        double timeSpanSeconds = (double)Math.Max(((this.EndTime - DateTime.UtcNow).TotalSeconds), 0.0d);
        // For example, 90 s remaining becomes 2 minutes, which at 1.5 gems per minute costs
        // ceil(3.0) = 3 gems. An end time in the past costs 0.
        int timeSpanMinutesCeiling = (int)Math.Ceiling(timeSpanSeconds / 60.0d);
        int cost = (int)Math.Ceiling(timeSpanMinutesCeiling * gemsPerMinute);
        return cost;
    }

	protected void FireStateChangeEvent(FMetaChange change)
	{
		// Does nothing when there are no subscribers.
		if (StateChangeEvent != null)
		{
			StateChangeEvent(change);
		}
	}

	public event Action<FMetaChange> StateChangeEvent;
	public event Action FusionCompleteEvent;

	// IBinReadWrite

	public bool BinRead(FBinReader reader)
	{
		// The read order must mirror BinWrite: version, GUID, state as an int, prototype DBID, end
		// time, shard DBID, uses. It returns false only if the state read fails, and by then
		// StationGUID is already set.
		var version = reader.ReadUInt();
		var guid = reader.ReadGuid();
		this.StationGUID = guid.ToString();

	    States state;
		if (!reader.ReadUnremappedEnumFromInt<States>(out state, States.None))
        {
            return false;
        }
	    State = state;

	    uint protoDBID = reader.ReadUInt();
		ProtoFusionStation = FMeta.FusionManager.GetProtoStation(protoDBID);

		EndTime = reader.ReadDateTime();

		var shardDBID = reader.ReadInt();
		// A shard DBID of 0 or an unknown one leaves ShardName as it was.
		FSimProtoCard shard = FSimProtoCardManager.GetProtoCardByDBID(shardDBID);
		if (shard != null)
		{
			ShardName = shard.Name;
		}

		Uses = reader.ReadInt();
		return true;
	}

	public void BinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentVersion);

		// StationGUID must parse as a Guid, or the constructor throws FormatException.
		Guid guid = new Guid(StationGUID);
		uint protoDBID = 0;
		// A missing prototype or unknown shard is written as DBID 0.
		if (ProtoFusionStation != null)
		{
			protoDBID = ProtoFusionStation.DBID;
		}

		int shardDBID = 0;
		FSimProtoCard shard = FSimProtoCardManager.GetProtoCard(ShardName);
		if (shard != null)
		{
			shardDBID = shard.DBID;
		}

		writer.Write(guid);
		writer.Write((int)State);
		writer.Write(protoDBID);
		writer.Write(EndTime);
		writer.Write(shardDBID);
		writer.Write(Uses);
	}
}
