/*
 * Exposes named UI colours as properties that look up FColorNames by name on every read. None of
 * them caches a value, so each returns whatever the palette holds at that moment.
 */
using UnityEngine;

namespace FUI
{
   public static class Colors
   {
       /// <summary>
       /// The basic colours also go through the palette, so their values come from FColorNames
       /// rather than Unity's Color constants.
       /// </summary>
       public static Color Black { get { return FColorNames.Get("Black"); } }
       public static Color White { get { return FColorNames.Get("White"); } }
       public static Color Red { get { return FColorNames.Get("Red"); } }
       public static Color Green { get { return FColorNames.Get("Green"); } }
       public static Color Blue { get { return FColorNames.Get("Blue"); } }

       public static Color SpindleText { get { return FColorNames.Get("SpindleText"); } }

       /// <summary>
       /// These strings are passed to FColorNames exactly as written, so a palette entry must carry
       /// the same name to be found.
       /// </summary>
       public static Color UITitle { get { return FColorNames.Get("UITitle"); } }
       public static Color UIBody { get { return FColorNames.Get("UIBody"); } }
       public static Color UIEmphasis { get { return FColorNames.Get("UIEmphasis"); } }
       public static Color UIEmphasisDark { get { return FColorNames.Get("UIEmphasisDark"); } }
       public static Color UIError { get { return FColorNames.Get("UIError"); } }

       public static Color UIBetterStat { get { return FColorNames.Get("UIBetterStat"); } }
       public static Color UIWorseStat { get { return FColorNames.Get("UIWorseStat"); } }

       public static Color UIDamage { get { return FColorNames.Get("UIDamage"); } }
       public static Color UIHeal { get { return FColorNames.Get("UIHeal"); } }
       
       public static Color UIDisabled { get { return FColorNames.Get("UIDisabled"); } }

       public static Color UISelf { get { return FColorNames.Get("UISelf"); } }
       public static Color UIAlly { get { return FColorNames.Get("UIAlly"); } }
       public static Color UIEnemy { get { return FColorNames.Get("UIEnemy"); } }

   }
}
