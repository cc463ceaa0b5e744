/*
 * Base component for visual behaviours. Load passes each resolved name/value pair, in list order,
 * to the virtual SetProperty, so subclasses handle the names they know.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TangoSim;

public class VisBehaviour : MonoBehaviour {
    public FSimID TargetID;
    public FVisObject VisObject;
	public VisBehaviour() : base() {
	}
	
	public void Load(FSeqVisBehaviour data) {
        // Applied in order, so a later duplicate name overwrites an earlier value.
        for(int i = 0; i < data.ResolvedProperties.Count; i++)
        {
            KeyValuePair<string, string> kvp = data.ResolvedProperties[i];
            this.SetProperty(kvp.Key, kvp.Value);
        }
    }


	//Returns true if the property was successfully set
    public virtual Boolean SetProperty(string propName, string value) {
		Boolean found = false;
		// The base accepts every name, so a subclass that falls back here reports success even for
		// unknown names.
		found = true;
		return found;
	}
}
