/*
 * Plain data holder for an account ID, minimum build number and two account-type flags.
 */
using System;

namespace TangoMeta
{
    public class FTangoAccount
    {
        public UInt64 AccountId { get; set; }
        public Int32 MinBuildNumber { get; set; }
        public bool IsSerenityAccount { get; set; }
        public bool IsSteamAccount { get; set; }
    }
}
