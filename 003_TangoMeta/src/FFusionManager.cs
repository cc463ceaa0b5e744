/*
 * Keeps the fusion station prototypes loaded from XML and looks them up by name or DBID. LoadXml
 * clears the list and hands each FusionStation child element to LoadFusionStationXml. That method
 * builds the prototype, stores it when its own LoadXml succeeds, and logs an error naming the
 * station otherwise.
 */
using System.Xml;
using System.Collections.Generic;

public class FFusionManager
{
	protected List<FProtoFusionStation>	mFusionStations = new List<FProtoFusionStation>();

	public FFusionManager()
  {

  }

	public bool LoadXml(XmlElement root)
	{
    // Clearing first makes a second load replace the stations rather than append to them.
    mFusionStations.Clear();
    bool success = true;

    foreach (XmlNode node in root.ChildNodes)
    {
      if (node.NodeType != XmlNodeType.Element)
        continue;

      XmlElement child = node as XmlElement;

      if (child.Name == "FusionStation")
      {
        FProtoFusionStation proto = LoadFusionStationXml(child);

        if (proto == null)
        {
          success = false;
          break;
        }
      }
    }

    return success;
	}

  public FProtoFusionStation LoadFusionStationXml(XmlElement child)
  {
    FProtoFusionStation proto = new FProtoFusionStation();

		if (proto == null)
		{
			return null;
		}

    bool success = proto.LoadXml(child);

    if (success)
    {
      mFusionStations.Add(proto);
    }
    else
    {
			FCoreUtil.Error("Error loading Fusion Station name '" + proto.Name + "'.");
    }

    return proto;
  }

	public FProtoFusionStation GetProtoStation(string name)
	{
		if (mFusionStations == null)
		{
			return null;
		}

		// This is a linear scan, so when two stations share a name the one loaded first is
		// returned.
		for (int i = 0; i < mFusionStations.Count; ++i)
		{
			if (mFusionStations[i].Name == name)
			{
				return mFusionStations[i];
			}
		}

		return null;
	}

	public FProtoFusionStation GetProtoStation(uint dbid)
	{
		if (mFusionStations == null)
		{
			return null;
		}

		for (int i = 0; i < mFusionStations.Count; ++i)
		{
			if (mFusionStations[i].DBID == dbid)
			{
				return mFusionStations[i];
			}
		}

		return null;
	}
}
