/*
 * Party operation results: 0 is Failure and 1 is Success, and 2 to 15 give specific reasons, so an
 * unset value reads as Failure.
 */
namespace NetworkProtocols
{
public enum ePartyOperationStatus { Failure = 0, Success = 1, RecipientUnavailable = 2, RecipientIneligible = 3, RecipientOffline = 4, LeaderUnavailable = 5, LeaderIneligible = 6, RecipientAlreadyInvited = 7, RecipientAlreadyInParty = 8, PartyIsFull = 9, PartyNotFound = 10, PlayerNotFound = 11, PartyMemberInLobby = 12, PartyInGame = 13, PlayerNotInvited = 14, TooManyMembersInParty = 15 }
}
