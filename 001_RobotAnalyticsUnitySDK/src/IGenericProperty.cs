/*
 * Implementers expose a read-only string giving the property's name.
 */
using UnityEngine;

public interface IGenericProperty
{
	string propertyName { get; }
}
