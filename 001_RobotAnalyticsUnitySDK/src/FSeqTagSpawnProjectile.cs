/// Sequencer tag for spawning projectiles.
public class FSeqTagSpawnProjectile: FSeqTag {

	/// The projectile prefab to use.
	protected string mPrefab;
	public string Prefab { get { return mPrefab; } }
	
	/// Name of the tag to send to a VisEvent on hit.
	protected string mHitTag;
	public string HitTag { get { return mHitTag; } }
	
	/// The target of the projectile-hit event.
	protected string mTarget;
	public string Target { get { return mTarget; } }
	
	public FSeqTagSpawnProjectile() : base() {}
	
	public override bool LoadXml( System.Xml.XmlElement root, FVisSequenceDef seqDef ) {
		base.LoadXml(root, seqDef);
		// A missing attribute keeps the prior value, which is null on a fresh tag.
		mPrefab = root.GetAttribStr("Prefab", seqDef, mPrefab);
		mHitTag = root.GetAttribStr("HitTag", seqDef, mHitTag);
		mTarget = root.GetAttribStr("Target", seqDef, mTarget);
		return true;
	}

	//! Deep clone the tag.
	public override FSeqTag DeepCopy() {
		FSeqTagSpawnProjectile gen = new FSeqTagSpawnProjectile();
		DeepCopyTo( gen );
		gen.mPrefab = mPrefab;
		gen.mHitTag = mHitTag;
		gen.mTarget = mTarget;
		return gen;
	}
	
	// Attribute parsing.
	public override bool SetProperty( string propName, string value ) {
		// Names handled by the base class are consumed there and never reach the switch below.
		if (base.SetProperty(propName,value)) {
			return true;
		}
		
		switch( propName ) {
			case "Prefab":
				mPrefab = value;
				break;
			case "HitTag":
				mHitTag = value;
				break;
			case "Target":
				mTarget = value;
				break;
			default:
				// Unknown names return false so the caller can report or try elsewhere.
				return false;
		}
		return true;
	}
}
