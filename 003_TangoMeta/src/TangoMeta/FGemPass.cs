/*
 * Records a pass that allows one daily claim per entry in DayPeriods. The number of entries is the
 * integer value of the pass type. Whole days elapsed since StartTime select the current entry,
 * which ClaimDay marks and DetermineClaimStatus inspects. Mutators raise StateChangeEvent with
 * delta changes. The binary form is versioned, and version 2 adds DBID and the repurchase flag.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    public class FGemPass : IBinReadWrite
    {
        public uint BinaryVersion { get; protected set; }
        public uint DBID { get; set; }
        public ulong ID { get; set; }
        public GemPassType PassType { get; set; }
        public DateTime StartTime { get; set; }
        public List<bool> DayPeriods { get; set; }
        public bool HasShownRepurchaseFlow { get; set; }
        /// <summary>
        /// False for an empty list; otherwise true only when the final day has been claimed.
        /// </summary>
        public bool HasClaimedLastDay { get { return DayPeriods.Count > 0 && DayPeriods[DayPeriods.Count - 1]; } }
        private const uint cCurrentBinaryVersion = 2;

        public FGemPass(uint passDBID, ulong passID, GemPassType passType, DateTime gemPassStartTime, bool hasShownRepurchaseFlow)
        {
            DBID = passDBID;
            ID = passID;
            PassType = passType;
            StartTime = gemPassStartTime;
            // For example, a pass type with value 7 gives seven unclaimed days.
            DayPeriods = new List<bool>(new bool[(int)passType]);
            HasShownRepurchaseFlow = hasShownRepurchaseFlow;            
        }

        /// <summary>
        /// Used before BinRead, which replaces the list.
        /// </summary>
        public FGemPass() 
        {
            DayPeriods = new List<bool>();
        }

        public string GetLootTable()
        {
			// For example, a pass type with value 7 yields "GemPass7DailyGems".
			return String.Format("GemPass{0}DailyGems", (int)PassType);
        }

		public bool BinRead(FBinReader reader)
		{
			// Data older than version 2 carries no DBID or repurchase flag, so those keep their
			// current values. BinaryVersion keeps the version that was read, while BinWrite always
			// writes the version 2 layout.
			BinaryVersion = reader.ReadUInt();
			ID = reader.ReadUlong();
            PassType = (GemPassType)reader.ReadInt();
            StartTime = reader.ReadDateTime();

            if (BinaryVersion >= 2)
            {
                DBID = reader.ReadUInt();
                HasShownRepurchaseFlow = reader.ReadBool();
            }

            DayPeriods = reader.ReadBoolList();
			
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
            writer.Write(cCurrentBinaryVersion);
			writer.Write(ID);
            writer.Write((int)PassType);
            writer.Write(StartTime);
            writer.Write(DBID);
            writer.Write(HasShownRepurchaseFlow);

            writer.Write(DayPeriods);
		}

        public void ClaimDay(int currentPassDay)
        {
            // An index outside DayPeriods throws ArgumentOutOfRangeException. Claiming a day again
            // still raises a delta.
            DayPeriods[currentPassDay] = true;
            FireStateChangeEvent(FMetaChangeGemPass.CreateDelta(currentPassDay));
        }

        public void ChangeStartTime(DateTime newStartTime)
        {
            StartTime = newStartTime;
            FireStateChangeEvent(FMetaChangeGemPass.CreateDelta(newStartTime));
        }

        public void SetHasShowRepurchaseFlow(bool hasShownRepurchaseFlow)
        {
            HasShownRepurchaseFlow = hasShownRepurchaseFlow;
            FireStateChangeEvent(FMetaChangeGemPass.CreateDelta(hasShownRepurchaseFlow));
        }


		protected void FireStateChangeEvent(FMetaChange change)
		{
			if (StateChangeEvent != null)
			{
				StateChangeEvent(change);
			}
		}

		public event Action<FMetaChange> StateChangeEvent;

        // Returns Day in current active period, or -1 if period is over.
        internal int GetActiveDayNumber()
        {
            // TimeSpan.Days counts whole days only, so 47 hours after StartTime is day 1.
            int day = (DateTime.UtcNow - StartTime).Days;
            if (day >= DayPeriods.Count)
            {
                return -1;
            }
            
            return day;
        }

        // Returns whether or not we need to show a notification badge indicator.
        // HACK due to not knowing a more efficient way to version the gempass, we iterate through the current day and determine if the player has claimed a reward,
        // through the turn-over into the subsequent day (where we are assuming the rewards remain the same.) => 24 + 24 * activeClaimDay
        // This hack allows us to no worry about updating every player live.
        public bool DetermineClaimStatus(DateTime nowUTC, out int timerSeconds, out int activeClaimDay)
        {
            // Returns true when today's entry is unclaimed. timerSeconds holds the seconds until
            // the next day starts. When the pass is over, activeClaimDay is -1 and timerSeconds is
            // 0.
            activeClaimDay = (nowUTC - StartTime).Days;
            if (activeClaimDay >= DayPeriods.Count)
            {
                activeClaimDay = -1;
                timerSeconds = 0;
                return false;
            }

            bool showClaim = true;
            if (DayPeriods[activeClaimDay] == true)
            {
                // Are we out of days?
                showClaim = false;
                int nextClaimDay = activeClaimDay + 1;
                if (nextClaimDay >= DayPeriods.Count)
                {
                    // -1 marks that today is claimed and no later day remains.
                    timerSeconds = -1;
                    return showClaim;
                }
            }

            // For example, with activeClaimDay 2 and now at StartTime + 50 h, the target is
            // StartTime + 72 h, so timerSeconds is 79200.
            var timeUntilNextDayForClaimSwitch = StartTime.AddHours(24 + (24 * activeClaimDay)) - nowUTC;
            timerSeconds = (int)timeUntilNextDayForClaimSwitch.TotalSeconds;
            return showClaim;
        }

        public static void PrintToConsole(FGemPass gemPass)
        {
            // Prints each day's claimed flag with its zero-based index.
            FConsoleCore.Output("GemPass:");
            FConsoleCore.Output("\t ID:" + gemPass.ID);
            FConsoleCore.Output("\t Type:" + gemPass.PassType + " DBID:" + gemPass.DBID);
            FConsoleCore.Output("\t StartTime:" + gemPass.StartTime);
            FConsoleCore.Output("\t ClaimedDays:");
            int day = 0;
            foreach (bool claimed in gemPass.DayPeriods)
            {
                FConsoleCore.Output(string.Format("\t\t Day {0}, Claimed= {1}", day, claimed));
                day++;
            }

            FConsoleCore.Output("\t HasShownRepurchaseFlow:" + gemPass.HasShownRepurchaseFlow);
        }
    }
}
