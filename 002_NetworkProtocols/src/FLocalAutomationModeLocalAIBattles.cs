/*
 * Runs unattended local AI games in a loop. In a game it advances the versus intro each frame and
 * quits once the game is done. When idle at the main menu with player metadata loaded, it waits
 * three seconds and starts a local sim game on a random PVP level with Hard AI and the player's
 * current deck.
 */
using UnityEngine;
using TangoSim;
using TangoMeta;

public class FLocalAutomationModeLocalAIBattles : FLocalAutomationModePerfStats
{
    /// <summary>
    /// -1 means no countdown is running. The first idle frame arms it, and starting a game clears
    /// it, so each idle period gets its own full delay.
    /// </summary>
    float mNextGameStartTime = -1f;

    public FLocalAutomationModeLocalAIBattles()
    {
        mCanLogInPregame = true;
        mCSVLog = true;
        mShowCancelButton = true;
    }

    public override void Update()
    {
        // Frame stats are sampled before the game-state logic runs.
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

    public void UpdateNotInGame()
    {
        if (!FLocalAutomation.IsIdleAtMainMenu())
        {
            return;
        }

        if (FApp.PlayerMeta == null)
        {
            return;
        }

        float delayBetweenGames = 3.0f;
        string gameLevel = string.Empty;
        if (mNextGameStartTime < 0)
        {
            mNextGameStartTime = Time.time + delayBetweenGames;
        }
        // Any frame that is no longer idle returns earlier. The armed time is kept, so an
        // interrupted countdown resumes where it was rather than restarting.
        if (mNextGameStartTime > Time.time)
        {
            return;
        }
        mNextGameStartTime = -1f;

        gameLevel = FMeta.GameVariables.RandomPVPLevel();
        string aiDifficulty = "Hard";
        FApp.StartLocalSimGame(gameLevel, 
            aiDifficulty,
            FApp.GetGameServerClient(FApp.PlayerMeta.GetCurrentSimDeck()), 
            false, 
            true, 
            true, 
            true);
    }
}
