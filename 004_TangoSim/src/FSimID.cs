/*
 * Identifies a simulation object by a kind and an integer number, and both equality and ordering
 * look at the two. Three reserved values share kind None and differ only by the numbers -1, -2 and
 * -3. Save and Load handle savegames, while BinRead and BinWrite handle the binary stream, and the
 * two pairs write the fields in different orders.
 */
using System;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
    [SaveVersion(0)]
    public struct FSimID : ISaveNonRef, IBinReadWrite
    {
        public FSimID(IDTypes type, int id)
        {
            IDType = type;
            ID = id;
        }

        /// <summary>
        /// Cast to int for binary writes and comparisons, so reordering members changes persisted
        /// data and sort order.
        /// </summary>
        [SaveEnum]
        public enum IDTypes
        {
            None = 0,
            Player,
            Card,
            Unit,
            SimEffect,
            Tile,
            Gear,
            World,
            DBPosition,
        }

        public IDTypes IDType;
        public int ID;

        public static readonly FSimID Invalid = new FSimID(IDTypes.None, -1);
        public static readonly FSimID Ignore = new FSimID(IDTypes.None, -2);
        public static readonly FSimID OptionalTargetPlaceholder = new FSimID(IDTypes.None, -3);

        /// <summary>
        /// Resets to the same kind and number as Invalid.
        /// </summary>
        public void Init()
        {
            IDType = IDTypes.None;
            ID = -1;
        }

        /// <summary>
        /// Only Invalid gets a name; Ignore prints as "-2:None".
        /// </summary>
        public override string ToString() {
            if (this == Invalid) {
                return "Invalid";
            }
            return ID.ToString() + ":" + IDType.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is FSimID && ((FSimID)obj).IDType == IDType && ((FSimID)obj).ID == ID;
        }

        /// <summary>
        /// Hashes the number alone, which stays consistent with equality since equal IDs share a
        /// number; IDs of different kinds with one number share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public bool Equals(FSimID other)
        {
            return (IDType == other.IDType) && (ID == other.ID);
        }

        /// <summary>
        /// Orders by kind first and then by number, so Player 100 sorts before Card 1.
        /// </summary>
        public int CompareTo(FSimID other)
        {
            if (IDType != other.IDType)
                return IDType.CompareTo(other.IDType);
            else
                return ID.CompareTo(other.ID);
        }

        public static bool operator == (FSimID x, FSimID y)
        {
            return (x.IDType == y.IDType) && (x.ID == y.ID);
        }

        public static bool operator != (FSimID x, FSimID y)
        {
            return (x.IDType != y.IDType) || (x.ID != y.ID);
        }


        /// <summary>
        /// The relational operators follow the same kind-then-number order as CompareTo.
        /// </summary>
        public static bool operator > (FSimID x, FSimID y)
        {
            if (x.IDType != y.IDType)
                return (int)x.IDType > (int)y.IDType;
            else
                return x.ID > y.ID;
        }

        public static bool operator >= (FSimID x, FSimID y)
        {
            if (x.IDType != y.IDType)
                return (int)x.IDType >= (int)y.IDType;
            else
                return x.ID >= y.ID;
        }

        public static bool operator < (FSimID x, FSimID y)
        {
            if (x.IDType != y.IDType)
                return (int)x.IDType < (int)y.IDType;
            else
                return x.ID < y.ID;
        }

        public static bool operator <= (FSimID x, FSimID y)
        {
            if (x.IDType != y.IDType)
                return (int)x.IDType <= (int)y.IDType;
            else
                return x.ID <= y.ID;
        }

        public void Save(FSavegameWriter writer)
        {
            writer.WriteEnum(IDType);
            writer.Write(ID);
        }

        public void Load(FSavegameReader reader)
        {
            IDType = reader.ReadEnum(IDTypes.None);
            ID = reader.ReadInt();
        }

        /// <summary>
        /// Reads the number before the kind, the reverse of Load, so the two formats cannot read
        /// each other's data.
        /// </summary>
        public bool BinRead(FBinReader reader) {
            ID = reader.ReadInt();
            IDType = (IDTypes)reader.ReadInt();
            return true;
        }

        public void BinWrite(FBinWriter writer) {
            writer.Write(ID);
            writer.Write((int)IDType);
        }
    }
}
