/*
 * Account form fields that validation can report on; None is 0.
 */
namespace NetworkProtocols
{
public enum eValidationField { None = 0, Nickname = 1, Email = 2, Password = 3 }
}
