using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Keeps a ordered queue of random seeds that mirrors the client's
/// 
/// As we can't send event bundles until the client has requested all of the seeds, we need to
/// keep an actual queue of seeds.
/// </summary>
public class FRandomSeedQueue : IBinReadWrite, IEnumerable<int>
{
    /// <summary>
    /// Raised when a seed is pushed onto or popped from the queue.
    /// </summary>
    public Action<FMetaChange> StateChangeEvent;


    /// <summary>
    /// The current binary state version.
    /// </summary>
    private const uint cCurrentBinaryVersion = 0u * sizeof(uint);


    //The most seeds we should ever need is enough to validate a full match
    protected const int cQueueSize = 10;

    /// <summary>
    /// Gets the version read from the binary
    /// </summary>
    public uint BinaryVersion { get; protected set; }

    //Random seed queue
    protected Queue<int> mQueue;

    #region Methods
    public FRandomSeedQueue()
    {
        // The capacity only presizes the queue; nothing here stops it from growing past
        // cQueueSize.
        mQueue = new Queue<int>(cQueueSize);
    }

    public IEnumerator<int> GetEnumerator()
    {
        return mQueue.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return mQueue.GetEnumerator();
    }

    /// <summary>
    /// Gets the next random seed.
    /// </summary>
    protected int GetNextSeed()
    {
        int seed = Pop();
        return seed;
    }

    public FRandom GetNextRandom()
    {
        int randSeed = GetNextSeed();
        return new FRandom(randSeed);
    }


    /// <summary>
    /// Topsoff the queue to cQueueSize.
    /// Returns the list of seeds that were added
    /// </summary>
    public List<int> FillQueue()
    {
        // Can be zero or negative when the queue already holds cQueueSize or more seeds; nothing
        // is added then and an empty list is returned.
        int numToAdd = cQueueSize - mQueue.Count;
        List<int> seeds = new List<int>(cQueueSize);

        if (numToAdd > 0)
        {
            FRandom rand = FRandom.Generic;
            for (int i = 0; i < numToAdd; ++i)
            {
                int seed = rand.NextInt();
                Push(seed);
                seeds.Add(seed);
            }
        }
        return seeds;
    }

    public List<int> GetAllSeeds()
    {
        return new List<int>(mQueue);
    }

    public int Pop(int seedHint = -1)
    {
        // Throws InvalidOperationException on an empty queue, so callers must keep the queue
        // filled before asking for a seed.
        int seed = mQueue.Dequeue();
        // The hint is only checked against the seed; a mismatch logs a warning and the popped seed
        // is still used.
        if (seedHint != -1 && seed != seedHint)
        {
            FCoreUtil.Warning("Popped seed {0} from the seed queue, but we were hinted that we would be popping seed {1}", seed, seedHint);
        }

        // Fired after the dequeue, so listeners see the seed that has actually left the queue.
        FireChangeEvent(new TangoMeta.FMetaChangeRandomSeed(MetaChangeVerb.Pop, seed));
        return seed;
    }

    public void Push(int seed)
    {
        mQueue.Enqueue(seed);
        FireChangeEvent(new TangoMeta.FMetaChangeRandomSeed(MetaChangeVerb.Push, seed));
    }

    public override string ToString()
    {
        if (mQueue == null || mQueue.Count <= 0)
            return "Random Seed Queue does not have a valid queue";

        string str = "Random Seed Queue has " + mQueue.Count + " seeds\n";
        foreach (var value in mQueue)
            str += "  " + value.ToString() + "\n";
        return str;
    }

    public void ApplyDelta(FMetaCommandDelta delta)
    {
        if (null != delta.NewRandomSeeds)
        {
            for (int seedNum = 0; seedNum < delta.NewRandomSeeds.Count; ++seedNum)
            {
                // Seeds from a delta are enqueued directly and raise no change event, unlike Push.
                mQueue.Enqueue(delta.NewRandomSeeds[seedNum]);
            }
        }
        return;
    }

    public void Clear()
    {
        mQueue.Clear();
    }

    public void Save(XmlElement root, string createParentName = null)
    {
        if (!String.IsNullOrEmpty(createParentName))
        {
            root = root.AddChild(createParentName);
        }
        foreach (int i in mQueue)
        {
            root.AddChild("Seed", i);
        }
    }

    public void Load(List<int> seeds)
    {
        // Clears first, so a null list leaves the queue empty rather than unchanged.
        Clear();
        if (seeds == null)
        {
            return;
        }
        for (int i = 0; i < seeds.Count; ++i)
        {
            mQueue.Enqueue(seeds[i]);
        }
    }

    public void Load(XmlElement root, string findParentName = null)
    {
        if (!String.IsNullOrEmpty(findParentName))
        {
            root = root.GetChild(findParentName);
            // A missing parent element returns without clearing, leaving the current seeds in
            // place.
            if (root == null)
            {
                return;
            }
        }
        Clear();
        int result;
        foreach (XmlElement element in root.Elements())
        {
            // Elements that are not named Seed or do not parse as int are skipped without error.
            if (element.Name == "Seed" && int.TryParse(element.InnerText, out result))
            {
                mQueue.Enqueue(result);
            }
        }
    }


    /// <summary>
    /// Raises the StateChanged event for a new change
    /// </summary>
    /// <param name="change"></param>
    public void FireChangeEvent(FMetaChange change)
    {
        if (this.StateChangeEvent != null)
        {
            this.StateChangeEvent(change);
        }
    }

    /// <summary>
    /// Converts the current state of the queue into a list of FMetaChanges that represents this state.
    /// Useful for syncing with a server.
    /// </summary>
    public IEnumerable<FMetaChange> ToChanges()
    {
        List<FMetaChange> changes = new List<FMetaChange>();

        foreach (var seed in mQueue)
        {
            // Replaying these PUSH changes in order rebuilds the same queue order, front first.
            changes.Add(new TangoMeta.FMetaChangeRandomSeed(MetaChangeVerb.Push, seed));
        }

        return changes;
    }

    /// <summary>
    /// Reads the binary version and the seed queue.
    /// </summary>
    public bool BinRead(FBinReader reader)
    {
        Clear();

        BinaryVersion = reader.ReadUInt();

        // Replaces the queue instance outright, so the capacity set in the constructor does not
        // carry over.
        mQueue = reader.ReadIntQueue();

        return true;
    }

    public void BinWrite(FBinWriter writer)
    {
        // Every write uses the current version whatever BinaryVersion was read.
        writer.Write(cCurrentBinaryVersion);
        writer.WriteIntQueue(mQueue);
    }

    #endregion
}
