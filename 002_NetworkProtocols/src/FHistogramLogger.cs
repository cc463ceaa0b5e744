/*
 * Collects numeric samples, such as load times, into fixed threshold buckets, and keeps a running
 * minimum, maximum, total and count plus a descending list of the largest values with their keys.
 * RecordValue updates all of these at once. AppendLogs adds comma-separated headers and values for
 * one row of a log, and GetTopN formats the largest-value list. ClearValues resets every statistic
 * but keeps the bucket thresholds, so one logger can report one window after another. The bucket
 * array is the caller's own array, kept by reference.
 */
using System.Collections.Generic;

public class FHistogramLogger
{
   // ------------------------------
   // - Types                      -
   // ------------------------------
   protected class TopEntry
   {
      public double mValue;
      public string mKey;

      public TopEntry( string key, double value )
      {
         mValue = value;
         mKey = key;
      }
   }

   public enum HistogramType
   {
      AssetLoad = 1,
      AssetLoadAsync = 2,
      BundleLoad = 3,
      BundleLoadAsync = 4,
      AssetLoad_OnThisFrame = 5,
      AysncErrorTime = 6
   }

   /// <summary>
   /// Lower bounds in ascending order. A value counts in the highest bucket whose bound it reaches,
   /// so with bounds {0, 10, 100} a value of 50 lands in bucket 1. A value below the first bound is
   /// counted in no bucket.
   /// </summary>
   protected double[] mBuckets;
   protected int[] mBucketCounts;

   protected int mNumTopN = 5;
   /// <summary>
   /// Kept sorted from largest to smallest and never longer than mNumTopN.
   /// </summary>
   protected List<TopEntry> mTopN = new List<TopEntry>();

   private double mMinValue = double.MaxValue;
   private double mMaxValue = double.MinValue;
   private double mTotalValue = 0.0;
   private int mNumValues = 0;

   private string mName = string.Empty;
   public HistogramType mType;

   public FHistogramLogger( HistogramType type, double[] buckets, int topN = 5 )
   {
      mBuckets = buckets;
      mBucketCounts = new int[ mBuckets.Length ];
      mName = type.ToString();
      mType = type;
      mNumTopN = topN;
   }

   public void RecordValue( string key, double value )
   {
      // See if we've found a new min or max
      if( value > mMaxValue ) { mMaxValue = value; }
      if( value < mMinValue ) { mMinValue = value; }

      // Find the bucket and increase its count
      // Buckets grow from bottom up.
      for( int i = mBuckets.Length - 1; i >= 0; i-- )
      {
         if( value >= mBuckets[i] )
         {
            mBucketCounts[i] += 1;
            break;
         }
      }


      // See if it belongs in the top N
      int index = mNumTopN;
      // Walks up from the last slot. The index stops at the highest slot that is empty or holds a
      // smaller value. With N=5, list {9,7,3} and value 8, slots 4 and 3 are empty, 8 beats 3 and
      // 7, and it stops at 9, so 8 is inserted at slot 1. An equal value does not beat an entry,
      // so a tie goes after the earlier key.
      for( int i = mNumTopN - 1; i >= 0; i-- )
      {
         if( i >= mTopN.Count )
         {
            index = i;
         }
         else if( value > mTopN[i].mValue )
         {
            index = i;
         }
         else { break; }
      }
      if( index < mNumTopN )
      {
         TopEntry e = new TopEntry( key, value );
         if( index < mTopN.Count ) { mTopN.Insert( index, e ); }
         else { mTopN.Add( e ); }

         // Inserting into a full list pushes it to N+1, and this drops the smallest entry.
         while( mTopN.Count > mNumTopN )
         {
            mTopN.RemoveAt( mTopN.Count - 1 );
         }
      }

      // Update running average
      mTotalValue += value;
      mNumValues += 1;
   }

   public void ClearValues()
   {
      mMinValue = double.MaxValue;
      mMaxValue = double.MinValue;
      mTotalValue = 0.0;
      mNumValues = 0;
      mTopN.Clear();
      for( int i = 0; i < mBucketCounts.Length; i++ )
      {
         mBucketCounts[i] = 0;
      }
   }

   public void AppendLogs( ref string fields, ref string values )
   {
      fields += "Name, ";
      values += mName + ", ";

      // With no samples this divides by zero and gives NaN. The block below replaces that and the
      // sentinel min and max with 0, so the row shows zeros.
      double avg = mTotalValue / mNumValues;
      if( mNumValues == 0 )
      {
         avg = 0.0;
         mMaxValue = 0.0;
         mMinValue = 0.0;
      }
      fields += "min, max, avg, total, ";
      values += string.Format( "{0:F2}, {1:F2}, {2:F2}, {3:F2}, ", mMinValue, mMaxValue, avg, mTotalValue );

      for( int i = 0; i < mBucketCounts.Length; i++ )
      {
         // Each header is "c" followed by that bucket's lower bound, so the columns line up with
         // the counts.
         fields += "c" + mBuckets[i] + ", ";
         values += mBucketCounts[i] + ", ";
      }
   }

   public string GetTopN()
   {
      string log = mName + " topN: ";
      for( int i = 0; i < mTopN.Count; i++ )
      {
         log += string.Format( "({0:F2}  {1}),  ", mTopN[i].mValue, mTopN[i].mKey );
      }
      return log;
   }
}
