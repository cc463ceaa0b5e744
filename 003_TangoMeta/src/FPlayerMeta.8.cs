using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

using TangoSim;

using Newtonsoft.Json;

public partial class FPlayerMeta : IBinReadWrite
{
    #region Members

    public static Action<string> CampaignUnlockedDelegate = null;
    public static Action<string> ChallengeUnlockedDelegate = null;
    public static Action OnFTUEIntroCompleted = null;
    public static Action OnLevel2 = null;
    public static Action OnLevel3 = null;
    public static Action OnLevel4 = null;
    public static Action OnLevel5 = null;
    public static Action OnLevel6 = null;

    //Data change handling
    protected static volatile object sVerbHandlersLock = new object();
    /// <summary>
    /// Filled lazily under sVerbHandlersLock; null means the verb-to-handler table has not been
    /// built yet.
    /// </summary>
    protected static Dictionary<MetaChangeEntity, Dictionary<MetaChangeVerb, MethodInfo>> sVerbHandlers = null;

    /// <summary>
    /// Enumeration for the possible statuses of Duel Chests.
    /// </summary>
    public enum DuelChestState
    {
        /// <summary>
        /// Zero is the default value, so an uninitialised state reads as having no chest.
        /// </summary>
        NoChest = 0,
        Normal,
        Complete,
        Cooldown
    }

    /// <summary>
    /// Matches runs of two or more whitespace characters, so a single space never matches.
    /// </summary>
    public static readonly Regex ConsecutiveWhitespaceRegex = new Regex(@"\s{2,}");
    #endregion
}
