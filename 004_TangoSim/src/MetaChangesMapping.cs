using System;

/// <summary>
/// MetaChangeAttribute is used to decorate a class definition to specify which entity type
/// it will be used to handle.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class MetaChangeAttribute : Attribute {
  /// <summary>
  /// Names the entity type a decorated class handles.
  /// </summary>
  public readonly MetaChangeEntity Entity;
  public MetaChangeAttribute(MetaChangeEntity entity) {
    this.Entity = entity;
  }
}

/// <summary>
/// ChangeVerbHandlerAttribute is used to specify methods in a class that will be used
/// to handle specific verbs.  A method with a given signature may be decorated with 
/// as many of these attributes as there are verbs it handles.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class ChangeVerbHandlerAttribute : Attribute {
  /// <summary>
  /// Names the verb a decorated method handles. One method can carry several of these.
  /// </summary>
  public readonly MetaChangeVerb Verb;
  public ChangeVerbHandlerAttribute(MetaChangeVerb verb) {
    this.Verb = verb;
  }
}

/// <summary>
/// Groups changes into buckets. Equality and hashing use only Group, while ordering puts SortOrder
/// first and then Group.
/// </summary>
public class MetaChangeBucket : IEquatable<MetaChangeBucket>, IComparable<MetaChangeBucket> {
  public readonly MetaChangeGroup Group;
  public readonly int SortOrder;

  public MetaChangeBucket(MetaChangeGroup group, int sortOrder) {
    this.Group = group;
    this.SortOrder = sortOrder;
  }

  /// <summary>
  /// Two buckets with the same Group but different SortOrder count as equal, yet CompareTo does not
  /// return 0 for them.
  /// </summary>
  public override int GetHashCode() {
    return Group.GetHashCode();
  }

  public override bool Equals(object other) {
    if (!(other is MetaChangeBucket) || other == null) {
      return false;
    }
    return Equals((MetaChangeBucket)other);
  }

  public bool Equals(MetaChangeBucket other) {
    return other != null && Group == other.Group;
  }

  public override string ToString() {
    return string.Format("{0}", Group.ToString());
  }

  /// <summary>
  /// Lower SortOrder comes first. Player is 0, Inventory and others are 1, the rest are 10.
  /// </summary>
  public static MetaChangeBucket Inventory = new MetaChangeBucket(MetaChangeGroup.Inventory, 1);
  public static MetaChangeBucket None = new MetaChangeBucket(MetaChangeGroup.None, 10);
  public static MetaChangeBucket Player = new MetaChangeBucket(MetaChangeGroup.Player, 0);
  public static MetaChangeBucket NewThings = new MetaChangeBucket(MetaChangeGroup.NewThings, 10);
  public static MetaChangeBucket RandomSeedQueue = new MetaChangeBucket(MetaChangeGroup.RandomSeedQueue, 10);
  public static MetaChangeBucket Pack = new MetaChangeBucket(MetaChangeGroup.Pack, 1);
  public static MetaChangeBucket Level = new MetaChangeBucket(MetaChangeGroup.Level, 1);
  public static MetaChangeBucket Reward = new MetaChangeBucket(MetaChangeGroup.Reward, 10);
  public static MetaChangeBucket Individual = new MetaChangeBucket(MetaChangeGroup.Individual, 10);
  public static MetaChangeBucket Quest = new MetaChangeBucket(MetaChangeGroup.Quest, 10);
  public static MetaChangeBucket CraftingStation = new MetaChangeBucket(MetaChangeGroup.CraftingStation, 1);
  public static MetaChangeBucket Deck = new MetaChangeBucket(MetaChangeGroup.Deck, 10);

  public int CompareTo(MetaChangeBucket other) {
    int cmp = 0;
    if (other == null) {
      // Null sorts after every bucket.
      cmp = -1;
    } else {
      cmp = SortOrder - other.SortOrder;
      if (cmp == 0) {
        // The group difference breaks ties, so buckets with the same SortOrder come out in enum
        // order.
        cmp = Group - other.Group;
      }
    }
    return cmp;
  }
}
