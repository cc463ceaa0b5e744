/*
 * Guild application actions: None is 0, submit is 1, cancel is 2.
 */
namespace NetworkProtocols
{
public enum eGuildApplicationEvent { None = 0, SubmitApplication = 1, CancelApplication = 2 }
}
