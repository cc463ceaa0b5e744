/*
 * Runs unattended server-backed AI games. In a game it advances the versus intro and quits when
 * the game is done. At an idle main menu it starts a multiplayer PVP game on a random level with a
 * random Hard default deck, passing empty callbacks.
 */
using UnityEngine;
using TangoSim;
using TangoMeta;
using BXPCoreUtil;

public class FLocalAutomationModeServerAIBattles : FLocalAutomationModePerfStats
{
    public FLocalAutomationModeServerAIBattles()
    {
        mCanLogInPregame = true;
        mCSVLog = true;
        mShowCancelButton = true;
    }

    public override void Update()
    {
        base.Update();
        if (FLocalAutomation.IsInGame())
        {
            UpdateInGame();
        }
        else
        {
            UpdateNotInGame();
        }
    }

    public void UpdateInGame()
    {
        FLocalAutomation.ReadyVersusIntro();

        if (!FLocalAutomation.IsGameDone())
        {
            return;
        }

        FApp.QuitGame();
    }

    /// <summary>
    /// There is no delay or player-metadata check here, so every Update that finds the main menu
    /// idle makes the start call.
    /// </summary>
    public void UpdateNotInGame()
    {
        if (!FLocalAutomation.IsIdleAtMainMenu())
        {
            return;
        }

        string gameLevel = FMeta.GameVariables.RandomPVPLevel();
        string aiDifficulty = "Hard";
        GameServerClient client = new GameServerClient();
        // A new client is built on each call, with a deck drawn from FRandom.Generic.
        client.Deck = FSim.DefaultSimDecks.GetRandomDeck(FRandom.Generic, true, aiDifficulty);

        //local real server startup
        FApp.StartHackMetaServerGame(GameModes.Multiplayer, GameTypes.PVP, gameLevel, aiDifficulty, true, client, 
            delegate () { }, 
            delegate (string msg) { }, 
            delegate () { });
    }
}
