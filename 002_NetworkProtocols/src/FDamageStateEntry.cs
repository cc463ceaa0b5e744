/*
 * A serialized pair: a health fraction from 0 to 1 and an object to enable.
 */
using System;
using UnityEngine;

[System.Serializable]
public class FDamageStateEntry
{
	[Range(0.0f, 1.0f)]
	public float HealthPercentage;
	public GameObject GameObjectToEnable;
}
