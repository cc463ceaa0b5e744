/*
 * Quest task kinds, numbered 0 to 14 without gaps: best results in a single game, running counts
 * of kills, wins or games, and play-a-mode tasks.
 */
namespace NetworkProtocols
{
public enum eQuestTaskType { None = 0, PlayAsOffensiveHero = 1, PlayAsDefensiveHero = 2, MostDamageSingleGame = 3, MostMinionKillsSingleGame = 4, MostPlayerKillsSingleGame = 5, MostLeadershipSingleGame = 6, MostCoinSingleGame = 7, NumberOfMinionKills = 8, NumberOfPlayerKills = 9, WinNumberOfGames = 10, PlayAnUnrankedGame = 11, PlayACoopGame = 12, PlayACustomGame = 13, PlayNumberOfGames = 14 }
}
