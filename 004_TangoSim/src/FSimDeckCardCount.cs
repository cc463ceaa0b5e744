/*
 * Pairs a card name with a count; the parameterless constructor leaves CardName null and Count at
 * 0.
 */
using System;

namespace TangoSim
{
  public class FSimDeckCardCount
  {
    public String CardName;
    public int    Count;

    public FSimDeckCardCount()
    {
    }
    public FSimDeckCardCount(String cardName, int count)
    {
      CardName = cardName;
      Count = count;
    }
  }
}
