/*
 * Request outcomes: 0 is none, 1 is success, and 2 to 6 are specific failure causes.
 */
namespace NetworkProtocols
{
public enum eRequestResult { Request_None = 0, Request_Success = 1, Request_Failure_Unknown = 2, Request_Failure_Level = 3, Request_Failure_NotEnoughFunds = 4, Request_Failure_NotFound = 5, Request_Failure_AccountError = 6 }
}
