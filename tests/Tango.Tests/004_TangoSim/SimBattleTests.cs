/*
 * Runs whole battles through the server-mode simulation. StartBattle loads the shared sim data,
 * builds and initialises a world and loops the AI's commands back into it; Step then drives that
 * world frame by frame until a condition holds or the world is done. One test plays a battle to
 * game over and checks both players' results. The other stops at turn six, saves, loads into a
 * fresh world, and checks that the copy saves to the same bytes and matches on turn, units, hand
 * and random stream.
 */
using System;
using System.Linq;
using System.Threading;
using TangoSim;
using Xunit;

namespace Tango.Tests
{
    /// <summary>
    /// A battle as the local game runs it: the Skirmish map from the data folder, both seats AI
    /// (FSimPlayerAI2 thinking on its thread), the world stepped frame by frame with
    /// RealtimeUpdate and Advance, and the AI's commands fed back through SendSimCommandHandler.
    /// </summary>
    [Collection(SimTestData.Battles)]
    public class SimBattleTests
    {
        /// <summary>
        /// The seed is passed to Init, and a failed Init ends the test at once through the
        /// assertion.
        /// </summary>
        static FSimWorld StartBattle(int seed)
        {
            SimTestData.Load();
            // This is a static setting, so it holds for every world made after it; a short limit
            // keeps battles well inside Step's 90-second guard.
            FSimConfig.AITimeLimit = 0.3f;
            var world = new FSimWorld(SimModes.Server);
            Assert.True(world.Init("Skirmish", "Normal", seed, Guid.NewGuid(), false));
            // There is no network in the test, so each command the AI sends is added straight back
            // to this same world.
            world.SendSimCommandHandler = command => world.AddSimCommand(command, null);
            world.EnterPregame(Fix64.MinusOne);
            world.StartNextPlayerTurn();
            return world;
        }

        /// <summary>
        /// The predicate is tested before IsDone and before each frame, so a predicate that is
        /// already true runs no frame at all.
        /// </summary>
        static void Step(FSimWorld world, Func<bool> until)
        {
            DateTime start = DateTime.UtcNow;
            while (!until() && !world.IsDone)
            {
                // This wall-clock guard makes a battle that runs past 90 seconds fail the test
                // instead of hanging the run.
                Assert.True((DateTime.UtcNow - start).TotalSeconds < 90, "the battle did not end in time");
                world.RealtimeUpdate(Fix64.One);
                world.Advance();
                // The AI thinks on its own thread, and sleeping a millisecond gives that thread
                // time to send commands between frames.
                Thread.Sleep(1);
            }
        }

        [Fact]
        public void TwoAIPlayersPlayTheSkirmishToTheEnd()
        {
            FSimWorld world = StartBattle(1234);
            // P2's AI ends its turns at once (EndTurnDelay 0), P1's after the default delay.
            world.PlayerAI2s[world.GetPlayer("P2").ID].EndTurnDelay = Fix64.Zero;
            // A predicate that is never true runs the battle until IsDone.
            Step(world, () => false);
            world.Destroy();

            Assert.Equal(FSimWorld.States.GameOver, world.State);
            FSimPlayer p1 = world.GetPlayer("P1");
            FSimPlayer p2 = world.GetPlayer("P2");
            // The loser is chosen from P1's result alone, so the two asserts below fail on a draw
            // or when neither player has lost.
            FSimPlayer loser = p1.GameResult == FSimPlayer.GameResults.Lost ? p1 : p2;
            FSimPlayer winner = loser == p1 ? p2 : p1;
            Assert.Equal(FSimPlayer.GameResults.Lost, loser.GameResult);
            Assert.Equal(FSimPlayer.GameResults.Won, winner.GameResult);
            Assert.Equal(0, loser.CrystalHitpoints);
            // A TurnCount above 2 rules out a game that ended within its first two turns.
            Assert.True(world.TurnCount > 2);
        }

        [Fact]
        public void AMidBattleSaveLoadsBackToTheSameState()
        {
            FSimWorld world = StartBattle(99);
            // Step also stops if the battle ends early, and in that case the IsDone assert below
            // fails the test.
            Step(world, () => world.TurnCount >= 6);
            world.Destroy();
            Assert.False(world.IsDone);

            var writer = new FBinWriter();
            // Saving without compression lets the raw bytes be compared directly.
            world.Save(writer, true, false, FSavegameCompressionMode.None);
            byte[] saved = writer.GetBytes();

            var loaded = new FSimWorld(SimModes.Server);
            loaded.Load(new FBinReader(saved));
            var rewriter = new FBinWriter();
            // The loaded world is saved with the same arguments, so equal bytes mean Load restored
            // everything that Save writes.
            loaded.Save(rewriter, true, false, FSavegameCompressionMode.None);

            Assert.True(saved.SequenceEqual(rewriter.GetBytes()), "the loaded world saves differently");
            Assert.Equal(world.TurnCount, loaded.TurnCount);
            Assert.Equal(world.TurnPlayerID, loaded.TurnPlayerID);
            // Units are compared as strings in list order, so the order of SearchableUnits must
            // match as well.
            Assert.Equal(world.SearchableUnits.Select(u => u.ProtoUnit.Name + u.Position + u.Hitpoints),
                loaded.SearchableUnits.Select(u => u.ProtoUnit.Name + u.Position + u.Hitpoints));
            Assert.Equal(world.GetPlayer("P1").Piles.Hand.Select(c => c.ProtoCardName + c.CardInstanceID + c.Source),
                loaded.GetPlayer("P1").Piles.Hand.Select(c => c.ProtoCardName + c.CardInstanceID + c.Source));
            // Drawing one number from each stream checks that the generator resumed at the same
            // point, not merely from the same seed.
            Assert.Equal(world.Random.NextInt(), loaded.Random.NextInt());
        }
    }
}
