/*
 * Server regions numbered 1 to 3, with None at 0 as the default.
 */
namespace NetworkProtocols
{
public enum eServerRegion { None = 0, NA = 1, EU = 2, CN = 3 }
}
