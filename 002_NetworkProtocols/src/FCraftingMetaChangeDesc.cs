/*
 * Holds a meta change together with an integer weight.
 */
using UnityEngine;

public class FCraftingMetaChangeDesc
{
	public FMetaChange MetaChange {get; set;}
	public int Weight {get; set;}

	public FCraftingMetaChangeDesc ()
	{
	}
}
