/*
 * Player requirement type whose XML factory returns null for every element.
 */
using System.Xml;
using TangoMeta;

public class FVisPlayerRequirement : FRequirement<FVisPlayer>
{
    public static FRequirement<FVisPlayer> AllocateRequirementForXmlElement(XmlElement element)
    {
        return null;
    }
}
