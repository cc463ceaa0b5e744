/*
 * Builds one avatar change from an avatar name plus the verb held by the base change, and every
 * constructor here fixes the quantity at 1. Avatar changes come from the Unlock and Update
 * factories or from a one-entry text detail in ParseDetail. The binary form is a version word
 * followed by the nullable name, read back in that same order. Update changes go to the player
 * bucket and every other verb goes to inventory. GetGDBID looks the name up in the avatar manager
 * before the helper maps the prototype's DBID.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    [MetaChange(MetaChangeEntity.Avatar)]
    public class FMetaChangeAvatar : FMetaChange, IAwardable
    {
        [Newtonsoft.Json.JsonProperty]
        public string AvatarName { get; protected set; }

        public override string GetLootString()
        {
            // Produces the base loot string, a dot, then the avatar name.
            return base.GetLootString() + "." + this.AvatarName;
        }

        public override bool IsSimilarTo(FMetaChange other)
        {
            // The base comparison must pass first. After that, two avatar changes match only when
            // their names are equal, compared ordinally.
            if (!base.IsSimilarTo(other))
                return false;

            FMetaChangeAvatar metaChangeAvatar = other as FMetaChangeAvatar;
            if (metaChangeAvatar == null)
                return false;

            if (metaChangeAvatar.AvatarName != this.AvatarName)
                return false;

            return true;
        }

        public ulong? GetGDBID()
        {
            // Starts at 0 and the helper's success flag is ignored, so a name with no prototype
            // returns 0 rather than null.
            ulong gdbid = 0;
            FMetaProtoAvatar protoAvatar = FMeta.AvatarManager.GetProtoAvatar(this.AvatarName);
            if (protoAvatar != null)
                FItemGDBIDHelper.GetGDBID(this.Entity, protoAvatar.DBID, out gdbid);

            return gdbid;
        }

        public override MetaChangeBucket GetBucket()
        {
            if (this.Verb == MetaChangeVerb.Update)
                return MetaChangeBucket.Player;

            return MetaChangeBucket.Inventory;
        }

        public HardAwardTypes GetHardAwardType()
        {
            return HardAwardTypes.ItemCredit;
        }

        const uint cCurrentVersion = 0;
        public FMetaChangeAvatar()
        { }

        public FMetaChangeAvatar(FMetaChangeAvatar other) : base(other) {
            this.AvatarName = other.AvatarName;
        }

        /// <summary>
        /// Quantity is always 1 for avatar changes built through this constructor or the factories
        /// that call it.
        /// </summary>
        public FMetaChangeAvatar(MetaChangeVerb verb, string avatarName) : base(verb, 1)
        {
            this.AvatarName = avatarName;
        }

        public static FMetaChangeAvatar CreateUnlock(string avatarName) { return new FMetaChangeAvatar(MetaChangeVerb.Unlock, avatarName); }
        public static FMetaChangeAvatar CreateUpdate(string avatarName) { return new FMetaChangeAvatar(MetaChangeVerb.Update, avatarName); }

        /// <summary>
        /// Builds the list eagerly with one Unlock per name, in input order. Duplicate names give
        /// duplicate changes, and an empty input gives an empty list.
        /// </summary>
        public static IEnumerable<FMetaChange> CreateUnlocks(IEnumerable<string> unlockedAvatars)
        {
            List<FMetaChange> metaChanges = new List<FMetaChange>();
            foreach (string avatarName in unlockedAvatars)
            {
                metaChanges.Add(CreateUnlock(avatarName));
            }
            return metaChanges;
        }

        public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
        {
            if (!ParseBase(verb, quantity))
                return false;

            // Only a single entry, the avatar name, is accepted. Any other count logs a warning
            // and fails, after ParseBase has already run.
            if (detail.Count != 1)
            {
                FCoreUtil.Warning("Detail for FMetaChangeAvatar has incorrect count({0})", detail.Count);
                return false;
            }

            this.AvatarName = detail[0];

            return true;
        }

        public override bool ReadChildData(FBinReader reader)
        {
            // The version word is read only to stay aligned with WriteChildData, which always
            // writes it first.
            UInt32 version = reader.ReadUInt();
            this.AvatarName = reader.ReadNullableString();
            return true;
        }

        public override void WriteChildData(FBinWriter writer)
        {
            // Must keep the order ReadChildData expects: version first, then the nullable name.
            writer.Write(cCurrentVersion);
            writer.WriteNullableString(this.AvatarName);
        }
    }
}
