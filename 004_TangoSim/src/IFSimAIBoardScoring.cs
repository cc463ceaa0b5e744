using System;
using System.Diagnostics.Contracts;
using BXPCoreUtil;

namespace TangoSim
{
    /// <summary>
    /// One board evaluation strategy for the AI. Init is called with the owning AI before any
    /// scoring.
    /// </summary>
    public interface IFSimAIBoardScoring
    {
        string Name { get; }

        void Init(FSimPlayerAI2 ai);
        float Score(FSimAIWorld world, Action<string> log);

        // The threat score we assign for a unit regardless of where it is on the board.
        float RawUnitThreat(FSimAIWorld world, FSimAIUnit unit);

        // The threat score assigned to a unit based on its location on the board.
        float UnitThreat(FSimAIWorld world, FSimAIUnit unit);

        // Priority for using actions on this unit or for assigning attacks.
        float UnitPriority(FSimAIWorld world, FSimAIUnit unit);
    }
}
