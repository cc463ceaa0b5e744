/*
 * Holds the delegate that builds one tree item, supplied at construction and exposed read-only;
 * GOTreeInit is an empty attribute marker.
 */
using System;

public class GOTreeInit : Attribute { }
public class FGOTreeBuilder {
  public delegate void BuildMethodDelegate(FGOTreeItemInterface item);
  protected BuildMethodDelegate mBuildMethod;

  public FGOTreeBuilder(BuildMethodDelegate buildMethod) {
    mBuildMethod = buildMethod;
  }
  public BuildMethodDelegate BuildMethod { get { return mBuildMethod; } }
}
