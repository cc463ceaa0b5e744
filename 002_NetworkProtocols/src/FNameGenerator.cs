/*
 * Loads name lists from an XML asset and produces random character names. Each child element named
 * WholeName, FirstName or LastName adds its non-empty Name attribute to the matching list. GetName
 * usually joins a random first and last name, sometimes returns a whole name, and returns a fixed
 * name when the lists are empty.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;	


public class FNameGenerator {
	protected string mFilename;
	
	protected List<string> mFirstNames = new List<string>();
	protected List<string> mLastNames = new List<string>();
	protected List<string> mWholeNames = new List<string>();
	
	public FNameGenerator() {}
	
	/// <summary>
	/// The generator is returned whether or not loading succeeded. An empty generator still answers
	/// GetName with the fixed name.
	/// </summary>
	public static FNameGenerator CreateFromXmlFile( string filename ) {
		FNameGenerator generator = new FNameGenerator();
		generator.LoadXml( filename );
		
		return generator;
	}
	
	public bool LoadXml( string filename ) {
		mFilename = filename;
		
		XmlElement root = FUtil.LoadXmlAsset( filename );
		
		if ( root == null ) {
			return false;
		}
		
		return LoadXml( root );
	}
	
	/// <summary>
	/// Comments, text nodes and elements with other names are skipped. The result is true once the
	/// walk over the children finishes.
	/// </summary>
	public bool LoadXml( XmlElement root ) {
		
		bool ret = true;
		
		foreach( XmlNode node in root.ChildNodes ) {
			if ( node.NodeType != XmlNodeType.Element ) {
				continue;
			}		
		
			XmlElement xmlElement = node as XmlElement;

			if ( node.Name == "WholeName" ) {
				string name = xmlElement.GetAttrib( "Name", string.Empty );
				
				if ( FCoreUtil.Valid( name ) ) {
					mWholeNames.Add( name );
				}
			} else if ( node.Name == "FirstName" ) {
				string name = xmlElement.GetAttrib( "Name", string.Empty );
				
				if ( FCoreUtil.Valid( name ) ) {
					mFirstNames.Add( name );
				}
			} else if ( node.Name == "LastName" ) {
				string name = xmlElement.GetAttrib( "Name", string.Empty );
				
				if ( FCoreUtil.Valid( name ) ) {
					mLastNames.Add( name );
				}
			}
		
		}
		
		return ret;
	}
	
	public string GetName() {
		return GetName( FRandom.Generic );
	}
	
	public string GetName( FRandom random ) {
		int doubleName = random.RangeInt( 0, 100 );
		
		// A whole name is used only when RangeInt returns exactly 0 and at least one whole name
		// was loaded. Otherwise the first-plus-last path is tried.
		if ( doubleName == 0 && mWholeNames.Count > 0 ) {
			int i = random.RangeIntExclusive( 0, mWholeNames.Count );
			return mWholeNames[ i ];
		}
		
		if ( mFirstNames.Count > 0 && mLastNames.Count > 0 )	{
			int firstName = random.RangeIntExclusive( 0, mFirstNames.Count );
			int lastName = random.RangeIntExclusive( 0, mLastNames.Count );

			return mFirstNames[ firstName ] + " " + mLastNames[ lastName ];
		}
		
		return "Jimmy McJimJim";
	}
}
