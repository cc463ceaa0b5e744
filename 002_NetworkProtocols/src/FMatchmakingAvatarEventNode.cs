/*
 * A stage node that adds a DoSpawnAnim hook, empty by default, for subclasses to override.
 */
using UnityEngine;

public class FMatchmakingAvatarEventNode : FNode
{
   // -------------------------------------------------
   // - Constructor(s)                                -
   // -------------------------------------------------
	public FMatchmakingAvatarEventNode( string name ) : base( name ) { }

   // -------------------------------------------------
   // - Methods                                       -
   // -------------------------------------------------
   public virtual void DoSpawnAnim() { }
}
