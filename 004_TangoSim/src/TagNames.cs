namespace TangoSim
{
	/// <summary>
	/// Tag names the code looks for by name (the tags themselves come from Tags.xml).
	/// </summary>
	public static class TagNames
	{
		public static class Types
		{
			public const string Boss = "Boss";
			public const string Building = "Building";
			public const string Crate = "Crate";
			public const string Crystal = "Crystal";
			public const string Hero = "Hero";
			public const string SummonCard = "SummonCard";
		}
	}

	/// <summary>
	/// Spell names the code looks for by name.
	/// </summary>
	public static class SpellNames
	{
		public const string Attack = "Attack";
	}
}
