using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using NetworkProtocols;
using TangoMeta;
using TangoMeta.Messages;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// FApp, the engine and the sim data are process-wide: the test that runs the program in the
	/// test process runs alone, after the others.
	/// </summary>
	[CollectionDefinition("ProgramInProcess", DisableParallelization = true)]
	public class ProgramInProcessCollection
	{
	}

	[Collection("ProgramInProcess")]
	public class SocialTests
	{
		/// <summary>
		/// The guild creation page's name check: the guild manager's request travels the program's
		/// meta connection (a BotNet message in its carrier) to the server, here the test standing
		/// for the master server on the embedded connection, and the server's answer comes back
		/// through FApp's BotNet dispatch to the guild manager and its listener. The program runs in
		/// this test's process, signed in through the first-start email page as the start test does.
		/// </summary>
		[Fact]
		public void GuildNameCheckReachesTheServerAndItsAnswerTheListener()
		{
			Environment.SetEnvironmentVariable("TANGO_DATA", DataFolder());
			Environment.SetEnvironmentVariable("TANGO_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "TangoSocialTest-" + Guid.NewGuid().ToString("N")));
			Player.Run(300, false);
			Player.Enter("social.test@example.com");
			Player.Enter("press ButtonPauseMainMenuButton");
			for (int i = 0; i < 300 && !FApp.MetaConnection.CanSendMessage(false); i++) {
				Player.RunFrames(1, false);
			}
			Assert.True(FApp.MetaConnection.CanSendMessage(false));

			FTangoProtocolHandler server = (FTangoProtocolHandler)FApp.MetaConnection.GetType()
				.GetField("mProtocolHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FApp.MetaConnection);
			RequestCheckGuildName asked = null;
			server.RegisterAuthenticatedClientMessageHandler(typeof(BotNetMessageCarrier), (sessionToken, message) => {
				// The other social managers' requests reach this stand-in too; only the check is answered.
				if (MessageUtil.Deserialize(((BotNetMessageCarrier)message).Payload) is RequestCheckGuildName request) {
					asked = request;
					ResponseCheckGuildName answer = new ResponseCheckGuildName();
					answer.Status = eGuildOperationStatus.Success;
					server.SendMessageToClient(new BotNetMessageCarrier(answer.SerializeMessage()));
				}
			});

			eGuildOperationStatus? answered = null;
			FApp.GuildManager.AddOnResponseCheckGuildName(status => answered = status);
			FApp.GuildManager.SendGuildCheckName("Tango Knights");
			for (int i = 0; i < 300 && answered == null; i++) {
				Player.RunFrames(1, false);
			}

			Assert.Equal("Tango Knights", asked?.Name);
			Assert.Equal(eGuildOperationStatus.Success, answered);
		}

		static string DataFolder([CallerFilePath] string sourceFile = "")
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "..", "..", "Data"));
		}
	}
}
