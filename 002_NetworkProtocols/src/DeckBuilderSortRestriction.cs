/*
 * Attribute that stores the strings passed to its constructor in RestrictedTo.
 */
using System;

public class DeckBuilderSortRestriction : Attribute
{
  public DeckBuilderSortRestriction(params string[] restrictedTo)
  {
    RestrictedTo = restrictedTo;
  }

  public string[] RestrictedTo { get; private set; }
}
