// Stands in for the game-hosting web service at FConfig.HackyMetaAddress that FApp.StartHackMetaServerGame posts
// CreateGame to: an HTTP listener on 127.0.0.1 that creates the game on this program's game server from the form's
// MapName and Difficulty, every seat played by the sim's AI, and answers FHackyMetaResponseCreateGame's JSON with the
// game server's address and port, the game's guid and the key of a client that follows the game and plays no seat.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using TangoSim;

namespace MasterServer
{
	public class GameHosting
	{
		readonly HttpListener mListener = new HttpListener();
		readonly GameServer mGameServer;

		public GameHosting(GameServer gameServer, int port)
		{
			mGameServer = gameServer;
			mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			mListener.Start();
			new Thread(Loop) { IsBackground = true, Name = "GameHosting" }.Start();
		}

		public void Stop()
		{
			mListener.Stop();
		}

		void Loop()
		{
			while (true) {
				HttpListenerContext context;
				try {
					context = mListener.GetContext();
				} catch (Exception) {
					return;
				}
				// the client posts its form to HackyMetaAddress + "CreateGame"
				if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/CreateGame") {
					context.Response.StatusCode = 404;
					context.Response.Close();
					continue;
				}
				NameValueCollection form;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
					form = HttpUtility.ParseQueryString(reader.ReadToEnd());
				}
				byte[] body = Encoding.UTF8.GetBytes(CreateGame(form["MapName"], form["Difficulty"]).ToJson());
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		/// <summary>
		/// The map's game as a lobby's, with no seat played by a client (each played by the AI) and one watching seat,
		/// whose key the client connects with.
		/// </summary>
		FHackyMetaResponseCreateGame CreateGame(string mapName, string difficulty)
		{
			Program.Log("CreateGame: map {0}, difficulty {1}", mapName, difficulty);
			Lobby lobby = new Lobby { MapName = mapName, Difficulty = difficulty ?? "" };
			Seat seat = new Seat { Watching = true };
			lobby.Seats.Add(seat);
			lock (mGameServer.Master.Sync) {
				lobby.Game = string.IsNullOrEmpty(mapName) || !mGameServer.MapExists(mapName) ? null : mGameServer.CreateGame(lobby);
			}
			if (lobby.Game == null) {
				Program.Log("CreateGame: no game on map {0}", mapName);
				return new FHackyMetaResponseCreateGame { Result = "UnknownMap" };
			}
			return new FHackyMetaResponseCreateGame { Result = "Ok", Game = new FSimGameInfo {
				IP = mGameServer.Address, Port = mGameServer.Port, GameGuid = lobby.Game.GameGuid, ClientGuid = seat.JoinKey,
				MapName = mapName, Difficulty = lobby.Difficulty
			} };
		}
	}
}
