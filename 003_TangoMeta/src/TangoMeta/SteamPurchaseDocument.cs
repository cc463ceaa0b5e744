/*
 * Plain record of one purchase order: account, order and transaction ids, pack id, sandbox flag,
 * three status flags and creation and update times, with no behavior of its own.
 */
using System;

namespace TangoMeta
{
    public class SteamPurchaseDocument
    {
        public ulong AccountSUID { get; set; }
        public ulong OrderID { get; set; }
        public ulong TransID { get; set; }
        public UInt32 PackDBID { get; set; }
        public bool IsSandbox { get; set; }
        public bool PurchaseCompleted { get; set; }
        public bool PurchaseFailed { get; set; }
        public bool PurchaseRedeemed { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
