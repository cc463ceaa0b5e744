// Stand-in for the Facepunch.Steamworks library: no Steam client runs here, so a Client is never valid, owns nothing and has no friends, achievements or tickets.
using System;
using System.Collections.Generic;

namespace Facepunch.Steamworks
{
	public class Client : IDisposable
	{
		public Client(uint appId)
		{
			AppId = appId;
			Achievements = new Achievements();
			Auth = new Auth();
			Friends = new Friends();
		}

		public uint AppId { get; private set; }
		public bool IsValid { get { return false; } }
		public ulong SteamId { get { return 0; } }
		public ulong OwnerSteamId { get { return 0; } }
		public string Username { get { return string.Empty; } }

		public Achievements Achievements { get; private set; }
		public Auth Auth { get; private set; }
		public Friends Friends { get; private set; }

		public void Update()
		{
		}

		public void Dispose()
		{
		}
	}

	public class Achievement
	{
		public string Id { get; set; }
		public bool State { get; set; }
	}

	public class Achievements
	{
		public Achievement[] All = new Achievement[0];

		public bool Trigger(string identifier, bool apply = true)
		{
			return false;
		}
	}

	public class Auth
	{
		public class Ticket
		{
			public byte[] Data;
		}

		public Ticket GetAuthSessionTicket()
		{
			return null;
		}
	}

	public struct Color
	{
		public byte r, g, b, a;
	}

	public class Image
	{
		public int Width;
		public int Height;
		public byte[] Data;
		public bool IsError { get { return Data == null; } }

		public Color GetPixel(int x, int y)
		{
			int i = (y * Width + x) * 4;
			Color c = new Color();
			c.r = Data[i];
			c.g = Data[i + 1];
			c.b = Data[i + 2];
			c.a = Data[i + 3];
			return c;
		}
	}

	public class SteamFriend
	{
		public ulong Id { get; set; }
		public string Name { get; set; }

		public Image GetAvatar(Friends.AvatarSize size)
		{
			return new Image();
		}
	}

	public class Friends
	{
		public enum AvatarSize
		{
			Small,
			Medium,
			Large
		}

		List<SteamFriend> mFriends = new List<SteamFriend>();

		public IEnumerable<SteamFriend> All { get { return mFriends; } }
		public IEnumerable<SteamFriend> AllFriends { get { return mFriends; } }

		public void GetAvatar(AvatarSize size, ulong steamid, Action<Image> callback)
		{
			if (callback != null) {
				// The callback runs at once with an Image whose Data is null, so IsError is true;
				// the Facepunch library delivers the avatar fetched from Steam instead.
				callback(new Image());
			}
		}
	}
}

namespace Facepunch.Steamworks.MicroTransactions
{
	public class AuthorizationResponse
	{
	}
}
