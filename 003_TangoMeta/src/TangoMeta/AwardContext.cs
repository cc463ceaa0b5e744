/*
 * Collects what a single transaction awards and where each award came from. A context takes a
 * transaction ID from the supplied generator when built. Callers then push award sources, and
 * every award added goes to whichever source is on top of the stack, tagged with a fresh ID from
 * the same generator. Popping only removes a source from the stack, so Sources keeps every source
 * ever pushed and the summary properties count across all of them. The context also totals
 * currency spent per currency type and reward card progress per faction.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    /// <summary>
    /// Pairs an awardable with the ID that FAwardContext.AddAward drew for it.
    /// </summary>
    public class FAwardableRecord
    {
        public ulong ID { get; set; }
        public IAwardable Awardable { get; set; }

        public FAwardableRecord(ulong id, IAwardable awardable)
        {
            ID = id;
            Awardable = awardable;
        }
    }

    /// <summary>
    /// Names the origin of a group of awards; each factory sets Source and fills at most the one
    /// matching ID, leaving the other nullable IDs null.
    /// </summary>
    public class FAwardSource
    {
        public AwardSource Source { get; protected set; }
        public List<FAwardableRecord> AwardableRecords { get; protected set; }
        public int? QuestDBID { get; protected set; }
        public uint? PackDBID { get; protected set; }
        public Guid? GameStateID { get; protected set; }
        public int? DuelChestDBID { get; protected set; }

        protected List<ulong> mTransactionDetailIDs;

        public FAwardSource(AwardSource source)
        {
            Source = source;
            AwardableRecords = new List<FAwardableRecord>();
        }

        /// <summary>
        /// Records are kept in the order added; duplicates are not checked.
        /// </summary>
        public void AddAward(ulong id, IAwardable awardable)
        {
            FAwardableRecord record = new FAwardableRecord(id,awardable);
            AwardableRecords.Add(record);
        }

        public static FAwardSource CreateGeneric(AwardSource source)
        {
            FAwardSource retSource = new FAwardSource(source);
            return retSource;
        }

        public static FAwardSource CreateForQuest(int dbid)
        {
            FAwardSource retSource = new FAwardSource(AwardSource.Quest);
            retSource.QuestDBID = dbid;
            return retSource;
        }

        public static FAwardSource CreateForGame(Guid gameStateID)
        {
            FAwardSource retSource = new FAwardSource(AwardSource.GameResult);
            retSource.GameStateID = gameStateID;
            return retSource;
        }

        public static FAwardSource CreateForPack(uint dbid)
        {
            FAwardSource retSource = new FAwardSource(AwardSource.Pack);
            retSource.PackDBID = dbid;
            return retSource;
        }

        public static FAwardSource CreateForDuelChest(int dbid)
        {
            FAwardSource retSource = new FAwardSource(AwardSource.DuelChest);
            retSource.DuelChestDBID = dbid;
            return retSource;
        }
    }

    public class FAwardContextRewardCardProgress
    {
        public int RewardCardDBID { get; set; }
        public int Level { get; set; }
        public int ProgressEarned { get; set; }
        public int NewTotal { get; set; }
    }

    public class FAwardContext
    {
        public ulong TransactionID { get; protected set; }
        public FMetaCommand Command { get; protected set; }
        public AwardProvider Provider { get; protected set; }
        public bool PermitNoAwardables { get; protected set; }
        public AwardCurrencyType CurrencyType { get; protected set; }
        public decimal CurrencyPrice { get; protected set; }
        public Guid? GameStateID { get; protected set; }
        public ulong PackDBID { get; protected set; }
        public List<FAwardSource> Sources { get; protected set; }
        public string ReceiptHash { get; protected set; }
        public List<FAwardContextRewardCardProgress> RewardCardProgress { get; protected set; }
        public bool IsSandboxReceipt { get; protected set; }
        public ulong SteamOrderID { get; protected set; }
        public Dictionary<int, int> RewardCardFactionProgress { get; protected set; }

        /// <summary>
        /// True once any source in Sources has at least one record; the loop stops at the first
        /// non-empty one.
        /// </summary>
        public bool ContainsAwardables
        {
            get
            {
                if (Sources == null)
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < Sources.Count; ++i)
                    {
                        if (Sources[i].AwardableRecords.Count > 0)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Sums the record counts of all sources in Sources; pushing the same source object twice
        /// lists it twice, so its records are counted twice.
        /// </summary>
        public int AwardableCount
        {
            get
            {
                int amount = 0;
                if (Sources != null)
                {
                    for (int i = 0; i < Sources.Count; ++i)
                    {
                        amount += Sources[i].AwardableRecords.Count;
                    }
                }

                return amount;
            }
        }

        /// <summary>
        /// Holds the currently active sources; its top receives new awards, while Sources keeps the
        /// history.
        /// </summary>
        protected Stack<FAwardSource> mSourceStack;
        protected System.Func<ulong> mTransactionIdGenerator;

        public void SetCost(AwardCurrencyType currencyType, decimal cost)
        {
            CurrencyType = currencyType;
            CurrencyPrice = cost;
        }

        /// <summary>
        /// Free text about the transaction, sent with its analytics facts.
        /// </summary>
        public string ConfigurationString { get; set; }

        /// <summary>
        /// Running totals per currency; a currency with no entry counts as 0.
        /// </summary>
        protected Dictionary<AwardCurrencyType, decimal> mCurrencySpent = new Dictionary<AwardCurrencyType, decimal>();

        /// <summary>
        /// Adds to the running total rather than replacing it: spending 5 and then 3 of one
        /// currency leaves 8.
        /// </summary>
        public void SpendCurrency(AwardCurrencyType currencyType, decimal amount)
        {
            mCurrencySpent[currencyType] = GetCurrencyResult(currencyType) + amount;
        }

        /// <summary>
        /// The total spent in the currency under this context.
        /// </summary>
        public decimal GetCurrencyResult(AwardCurrencyType currencyType)
        {
            decimal spent;
            // TryGetValue leaves spent at 0 when the currency is absent, so unspent currencies
            // report 0 without an entry being created.
            mCurrencySpent.TryGetValue(currencyType, out spent);
            return spent;
        }

        public void SetPackDBID(ulong dbid)
        {
            PackDBID = dbid;
        }

        public void SetGameStateID(Guid gameStateID)
        {
            GameStateID = gameStateID;
        }

        public void SetReceiptHash(string receiptHash, bool isSandboxReceipt)
        {
            ReceiptHash = receiptHash;
            IsSandboxReceipt = isSandboxReceipt;
        }

        public void SetSteamOrderID(ulong _orderID)
        {
            SteamOrderID = _orderID;
        }

        /// <summary>
        /// The generator is called once here for TransactionID and kept for AddAward, which calls
        /// it again for each recorded award.
        /// </summary>
        public FAwardContext(System.Func<ulong> transactionIdGenerator, FMetaCommand command, AwardProvider provider, bool permitNoAwardables)
        {
            TransactionID = transactionIdGenerator();
            Command = command;
            Provider = provider;
            PermitNoAwardables = permitNoAwardables;

            mSourceStack = new Stack<FAwardSource>();
            mTransactionIdGenerator = transactionIdGenerator;

            Sources = new List<FAwardSource>();

            RewardCardProgress = new List<FAwardContextRewardCardProgress>();
            RewardCardFactionProgress = new Dictionary<int, int>();
        }

        public FAwardContext(System.Func<ulong> transactionIdGenerator, AwardProvider provider, bool permitNoAwardables)
            : this(transactionIdGenerator, null, provider, permitNoAwardables)
        { 
        }

        public FAwardContext(System.Func<ulong> transactionIdGenerator, AwardProvider provider)
            : this(transactionIdGenerator, null, provider, false)
        { 
        }

        /// <summary>
        /// The source becomes the target for AddAward until popped and is also appended to Sources
        /// for good; an Unknown provider only logs a warning, and the push still happens.
        /// </summary>
        public void PushSource(FAwardSource source)
        {
            if (Provider == AwardProvider.Unknown)
            {
                // Command is null for the shorter constructors, so the warning names it 'null' in
                // that case.
                FCoreUtil.Warning("FAwardContext command '{0}' is setting an FAwardSource object when context Provider is 'Unknown'", Command != null ? Command.GetType().Name : "null");
            }

            mSourceStack.Push(source);
            Sources.Add(source);
        }

        /// <summary>
        /// Returns null after a warning on an empty stack; the popped source stays in Sources, and
        /// later awards go to the source below it.
        /// </summary>
        public FAwardSource PopSource()
        {
            if (mSourceStack.Count == 0)
            {
                FCoreUtil.Warning("Trying to pop an FAwardSource, but the stack is empty");
                return null;
            }

            return mSourceStack.Pop();
        }

        /// <summary>
        /// Returns 0 when nothing is recorded: a null awardable, an award of type None, a
        /// NoAwards provider, or no pushed source.
        /// </summary>
        public ulong AddAward(IAwardable awardable)
        {
            if (awardable == null)
            {
                return 0;
            }

            if (awardable.GetHardAwardType() == HardAwardTypes.None)
            {
                return 0;
            }

            if (Provider == AwardProvider.NoAwards)
            {
                return 0;
            }

            // Awards need a target, so without a pushed source the award is dropped and no ID is
            // drawn from the generator.
            if (mSourceStack.Count == 0)
            {
                return 0;
            }

            // Only an accepted award consumes a generator value; the returned ID is also stored
            // with the record.
            ulong transID = mTransactionIdGenerator();
            mSourceStack.Peek().AddAward(transID, awardable);
            return transID;
        }

        /// <summary>
        /// Accumulates per faction: registering 10 and then 5 for faction 2 leaves 15.
        /// </summary>
        public void RegisterRewardCardProgress(int factionID, int earned)
        {
            if (RewardCardFactionProgress.ContainsKey(factionID))
            {
                RewardCardFactionProgress[factionID] += earned;
            }
            else
            {
                RewardCardFactionProgress.Add(factionID, earned);
            }
        }

        /// <summary>
        /// A null entry is ignored; entries are appended without merging, unlike the per-faction
        /// totals above.
        /// </summary>
        public void AddRewardCardProgress(FAwardContextRewardCardProgress progress)
        {
            if (progress == null)
            {
                return;
            }

            RewardCardProgress.Add(progress);
        }
    }
}
