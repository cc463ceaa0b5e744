/*
 * Wraps a list of bans so they can be counted, enumerated and written as a single object; every
 * collection member forwards to PlayerBans.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TangoMeta
{
    public class FTangoPlayerBanCollection: IBinReadWrite, ICollection, IEnumerable<FTangoPlayerBan>
    {
        public List<FTangoPlayerBan> PlayerBans;

        public FTangoPlayerBanCollection()
        {
            PlayerBans = new List<FTangoPlayerBan>();
        }

        public FTangoPlayerBanCollection(IEnumerable<FTangoPlayerBan> playerBans)
        {
            // Copies the sequence, so later changes to the source do not affect this collection.
            PlayerBans = new List<FTangoPlayerBan>(playerBans);
        }

        #region IEnumerable support
        public int Count { get { return ((ICollection)PlayerBans).Count; } }
        public bool IsSynchronized { get { return ((ICollection)PlayerBans).IsSynchronized; } }
        public object SyncRoot { get { return ((ICollection)PlayerBans).SyncRoot; } }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)PlayerBans).CopyTo(array, index);
        }

        /// <summary>
        /// foreach uses this public non-generic method, so `var` gives object items and a typed
        /// loop variable casts each one.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)PlayerBans).GetEnumerator();
        }

        IEnumerator<FTangoPlayerBan> IEnumerable<FTangoPlayerBan>.GetEnumerator()
        {
            return ((IEnumerable<FTangoPlayerBan>)PlayerBans).GetEnumerator();
        }


        #endregion

        #region BinRead/BinWrite
        public bool BinRead(FBinReader reader)
        {
           // Replaces the whole list with the one read from the stream.
           PlayerBans = reader.ReadBinaryObjectList<FTangoPlayerBan>(false);
            return true;
        }
        public void BinWrite(FBinWriter writer)
        {
            writer.WriteBinaryObjectList(PlayerBans, false);
        }
        #endregion
    }
}
