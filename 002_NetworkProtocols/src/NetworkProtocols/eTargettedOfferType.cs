/*
 * Targeted offer kinds: None, or one tutorial-completion offer at 1.
 */
namespace NetworkProtocols
{
public enum eTargettedOfferType { None = 0, NPE_SurvivalTutorialCompleted = 1 }
}
