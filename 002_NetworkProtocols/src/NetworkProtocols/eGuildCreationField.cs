/*
 * Guild creation fields that a request can refer to: None, Name or Tag.
 */
namespace NetworkProtocols
{
public enum eGuildCreationField { None = 0, Name = 1, Tag = 2 }
}
