// Stands in for the master server's social side (friends, guilds, chat, leaderboards, friendly games).
using NetworkProtocols;

namespace MasterServer
{
	partial class Master
	{
		bool HandleSocial(MasterClient from, BotNetMessage message)
		{
			return false;
		}
	}
}
