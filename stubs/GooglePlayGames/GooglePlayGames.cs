// Stand-in for the Google Play Games plugin: no Play Games service here; activating it leaves the user signed out.
namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames
{
	using GooglePlayGames.BasicApi;

	public class PlayGamesPlatform
	{
		public static PlayGamesClientConfiguration Configuration { get; private set; }
		public static bool Activated { get; private set; }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			Configuration = configuration;
		}

		public static void Activate()
		{
			Activated = true;
		}
	}
}
