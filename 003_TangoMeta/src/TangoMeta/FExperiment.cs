/*
 * Groups the variants of one named experiment and picks one for a device. Variants are unique by
 * name within the list, and their list order matters. GetWeightedRandomVariant walks them in order
 * against a score derived from the device ID, while GetForcedVariantForBuildNumber selects by
 * build threshold instead.
 */
using System;
using System.Collections.Generic;

namespace TangoMeta
{
    public class FExperiment
    {
        protected string mExperimentName;
        protected List<FExperimentVariant> mVariants;

        public string ExperimentName
        {
            get
            {
                return mExperimentName;
            }
        }

        public FExperiment(string name)
        {
            mExperimentName = name;
            mVariants = new List<FExperimentVariant>();
        }

        public void AddVariant(FExperimentVariant variant)
        {
            if (variant == null)
            {
                return;
            }

            // Variants belonging to another experiment are ignored silently.
            if (variant.ExperimentName != mExperimentName)
            {
                return;
            }

            // Replacing a variant moves it to the end of the list, which shifts the cumulative
            // weight ranges and can change which variant a device gets.
            mVariants.RemoveAll(v => v.VariantName == variant.VariantName);
            mVariants.Add(variant);
        }

        public FExperimentVariant FindVariantByName(string variantName)
        {
            for (int iVariant = 0; iVariant < mVariants.Count; ++iVariant)
            {
                if (mVariants[iVariant].VariantName == variantName)
                {
                    return mVariants[iVariant];
                }
            }

            return null;
        }

        public uint GetTotalWeight()
        {
            uint totalWeight = 0;
            for (int iVariant = 0; iVariant < mVariants.Count; ++iVariant)
            {
                totalWeight += mVariants[iVariant].VariantWeight;
            }

            return totalWeight;
        }

        public FExperimentVariant GetWeightedRandomVariant(string deviceID)
        {
            uint totalWeight = GetTotalWeight();
            if (totalWeight < 1)
            {
                return null;
            }

            // First, since we key off of device ID, let's mash deviceID with the experiment string and
            // turn that into an integer.
            byte[] sha1Bytes = FCoreUtil.SHA1Hash(deviceID + ExperimentName);
            // SHA-1 yields 20 bytes, so five 4-byte chunks are summed into one int that depends
            // only on the device ID and experiment name.
            int intHash = 0;
            for (int i = 0; i < sha1Bytes.Length; i += sizeof(int))
            {
                intHash += FCoreUtil.ToInt32(sha1Bytes, i);
            }
            intHash = Math.Abs(intHash);

            // We now have a good random int based on this device's ID.
            // Use that as the seed for our random number generator.
            FRandom rand = new FRandom(intHash);
            uint deviceRandomWeightScore = rand.RangeUInt(1, totalWeight);

            // Worked example with weights A=3, B=0, C=5: a score of 3 lands in A; a score of 6
            // exceeds A, leaves 3, skips B as weight 0, and lands in C.
            uint currentWeightTotal = deviceRandomWeightScore;

            // Okay, now we know which variant we fall into by comparing the device's ideal
            // weight value with the cumulative weights of each variant.
            for (int iVariant = 0; iVariant < mVariants.Count; ++iVariant)
            {
                FExperimentVariant variant = mVariants[iVariant];

                if (variant.VariantWeight == 0)
                {
                    continue;
                }

                if (variant.VariantWeight >= currentWeightTotal)
                {
                    return variant;
                }
                else
                {
                    currentWeightTotal -= variant.VariantWeight;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the variant whose ForceIfMinBuildNumberBelow is the highest threshold still
        /// above the player's build, or null. With thresholds 100 and 200, build 150 picks 200's
        /// variant, build 50 also picks 200, and build 250 picks none; equal thresholds keep the
        /// first.
        /// </summary>
        public FExperimentVariant GetForcedVariantForBuildNumber(int playerMetaMinBuildNumber)
        {
            // A build of 0 or less never forces a variant.
            if (playerMetaMinBuildNumber <= 0)
            {
                return null;
            }

            int highestForcedBuildNumber = 0;
            FExperimentVariant forcedVariant = null;
            for (int iVariant = 0; iVariant < mVariants.Count; ++iVariant)
            {
                FExperimentVariant variant = mVariants[iVariant];

                if (variant.ForceIfMinBuildNumberBelow > 0 &&
                    variant.ForceIfMinBuildNumberBelow > highestForcedBuildNumber &&
                    playerMetaMinBuildNumber < variant.ForceIfMinBuildNumberBelow)
                {
                    highestForcedBuildNumber = variant.ForceIfMinBuildNumberBelow;
                    forcedVariant = variant;
                }
            }

            return forcedVariant;
        }
    }
}
