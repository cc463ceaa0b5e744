using System;
using BXPCoreUtil;

namespace TangoSim
{
	/// <summary>
	/// This is identical to FLootNode<FSimLootTableManager> except the native implementation caused a compile error in Mono
	/// when specifying the PersistentBase using the FLootTableManager version.
	/// </summary>
	[Serializable]
	public abstract class FSimLootNode : FLootNode<FSimWorld, string>
	{
		/// <summary>
		/// The only constructor is private, so derived types can only be nested inside this class.
		/// </summary>
		private FSimLootNode(FSimLootTableManager manager) : base(manager) { }
	}
}
