using UnityEngine;
using TangoSim;

/// <summary>
/// What the deck builder's card entries (inventory, deck and power entries) report to: the deck they
/// are shown against, and the press-and-hold card popup.
/// </summary>
public interface IDeckBuilderCardEntryRecipient
{
	FSimDeck GetCurrentDeck();
	void HandleCardPopupStart(FNode node, FSimProtoCard simProtoCard, Vector2 screenPosition);
	void HandleCardPopupCancel(FNode node, Vector2 screenPosition);
	void HandleCardPopupEnd(FNode node, int uniqueKey, FSimProtoCard simProtoCard);
}
