// Stand-in for the Vexe framework's DoNotToString attribute: marks a member that a generated ToString leaves out.
using System;

namespace Vexe.Runtime.Types
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DoNotToStringAttribute : Attribute
	{
	}
}
