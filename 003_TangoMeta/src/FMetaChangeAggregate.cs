/*
 * Groups meta changes of one bucket under a single change so they can be described, written and
 * read as one. Add collects child changes and rejects aggregates. The binary methods write and
 * read the child list through FMetaChange's list helpers. CompareTo orders aggregates by bucket.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TangoMeta;

public partial class FMetaChangeAggregate : FMetaChange, System.IComparable<FMetaChangeAggregate>
{
    private MetaChangeBucket mBucket = MetaChangeBucket.None;
    private List<FMetaChange> mChanges = new List<FMetaChange>();

    public FMetaChangeAggregate(MetaChangeBucket bucket)
    {
        mBucket = bucket;
    }

    public override string GetLootString()
    {
        // Building the loot string also sets Quantity to the current child count, so Quantity is
        // only current after this call.
        Quantity = mChanges.Count;

        StringBuilder sb = new StringBuilder(string.Format("Aggregate({0}):", mBucket.ToString()));
        for( int i = 0; i < mChanges.Count; ++i )
        {
            sb.AppendLine("  ");
            sb.Append(mChanges[ i ].GetLootString());
            sb.AppendFormat(" ({0})", mChanges[ i ].Quantity);
        }
        sb.AppendLine();
        return sb.ToString();
    }

    public void Add(FMetaChange change)
    {
        // Add never nests one aggregate inside another; such a change is dropped with a warning.
        if( change is FMetaChangeAggregate )
        {
            FCoreUtil.Warning("FMetaChangeAggregate cannot aggregate itself");
            return;
        }

        mChanges.Add(change);
    }

    public List<FMetaChange> GetChanges()
    {
        // Returns the live list, so a caller that changes it changes this aggregate.
        return mChanges;
    }
    public void ClearChanges()
    {
        mChanges.Clear();
    }

    public override MetaChangeBucket GetBucket()
    {
        return mBucket;
    }

    /// <summary>
    /// An aggregate has no loot string of its own.
    /// </summary>
    public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
    {
        return false;
    }

    public override bool ReadChildData(FBinReader reader)
    {
        // Replaces the child list rather than appending to it.
        mChanges = FMetaChange.ReadList(reader);
        return true;
    }

    public override void WriteChildData(FBinWriter writer)
    {
        FMetaChange.WriteList(writer, mChanges);
    }

    public int CompareTo(FMetaChangeAggregate other)
    {
        // A null other sorts after this aggregate.
        if( other == null ) { return -1; }

        return mBucket.CompareTo(other.mBucket);
    }
}
