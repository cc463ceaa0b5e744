/*
 * Tests the byte format of master-server messages. Each message is wrapped in a
 * BotNetMessageCarrier, turned into bytes, and read back through BaseMessage.BinRead and
 * MessageUtil.Deserialize. The tests check that scalar fields, lists, nested items and null list
 * entries survive the trip, and that cut or unrecognised buffers are refused instead of being half
 * read.
 */
using System;
using System.Collections.Generic;
using NetworkProtocols;
using TangoMeta.Messages;
using Xunit;

namespace Tango.Tests
{
	public class NetworkProtocolsTests
	{
		// The meta connection's path for a master-server message: SerializeMessage into a
		// BotNetMessageCarrier on the way out, MessageUtil.Deserialize of its Payload on the way in.
		static T RoundTrip<T>(BotNetMessage message) where T : BotNetMessage
		{
			byte[] wire = new BotNetMessageCarrier(message.SerializeMessage()).ToByteArray();
			var carrier = Assert.IsType<BotNetMessageCarrier>(BaseMessage.BinRead(wire));
			return Assert.IsType<T>(MessageUtil.Deserialize(carrier.Payload));
		}

		[Fact]
		public void SteamFriendSyncRequestKeepsItsList()
		{
			var sent = new RequestSyncSteamFriends { PlayerSteamID = 76561198000000001UL, SteamIDs = new List<ulong> { 11, 22, 33 } };
			sent.SessionToken = 42;
			var read = RoundTrip<RequestSyncSteamFriends>(sent);
			Assert.Equal(42UL, read.SessionToken);
			Assert.Equal(sent.PlayerSteamID, read.PlayerSteamID);
			Assert.Equal(sent.SteamIDs, read.SteamIDs);
		}

		[Fact]
		public void FriendPushesKeepTheirNestedEntries()
		{
			var friend = new FriendItem
			{
				AccountSUID = 7, PlayerName = "Ana", FacebookID = 8, SteamID = 9, GuildTag = "TG", GuildName = "The Guild",
				AvatarDBID = 3, RankedScore = 1200, Level = 12, Presence = ePlayerPresence.PlayerPresence_InGame,
				LastLogout = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc), FriendlyGamesBlocked = true, IsSteamAutoAddFriend = true
			};
			FriendItem readFriend = RoundTrip<PushFriendUpdate>(new PushFriendUpdate { UpdatedFriendItem = friend }).UpdatedFriendItem;
			// With strict set, every public field and property of FriendItem is compared, so a
			// member the serializer drops or alters fails here.
			Assert.Equivalent(friend, readFriend, strict: true);

			var notifications = new PushFriendNotifications();
			notifications.FriendNotifications.Add(new RareCardNotification { AccountID = 7, CardDBIDs = new List<int> { 101, 202 } });
			// A null entry in the polymorphic list must come back as a null in the same slot, not
			// be skipped, so the count below stays 2.
			notifications.FriendNotifications.Add(null);
			List<FriendNotification> read = RoundTrip<PushFriendNotifications>(notifications).FriendNotifications;
			Assert.Equal(2, read.Count);
			var rare = Assert.IsType<RareCardNotification>(read[0]);
			Assert.Equal(7UL, rare.AccountID);
			Assert.Equal(new List<int> { 101, 202 }, rare.CardDBIDs);
			Assert.Null(read[1]);
		}

		[Fact]
		public void CutOrUnknownBuffersAreRefused()
		{
			byte[] data = new ResponseGetFriends { Friends = new List<FriendItem> { new FriendItem { PlayerName = "Ana" } } }.SerializeMessage();
			// Cutting the last three bytes leaves the friend list short, and the test requires the
			// reader to throw ArgumentOutOfRangeException when it runs past the end rather than
			// return a partial message.
			Array.Resize(ref data, data.Length - 3);
			Assert.Throws<ArgumentOutOfRangeException>(() => MessageUtil.Deserialize(data));

			byte[] unknown = new byte[40];
			// The buffer starts with the uint 12345 followed by zeros, and the test expects
			// Deserialize to return null for it rather than throw.
			BitConverter.GetBytes(12345u).CopyTo(unknown, 0);
			Assert.Null(MessageUtil.Deserialize(unknown));
			// Two bytes cannot even hold that four-byte leading value; ThrowsAny passes for
			// ArgumentException or any subclass, such as ArgumentOutOfRangeException.
			Assert.ThrowsAny<ArgumentException>(() => MessageUtil.Deserialize(new byte[2]));
		}
	}
}
