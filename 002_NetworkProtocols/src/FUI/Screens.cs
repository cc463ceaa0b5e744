/*
 * Gives letterbox bar dimensions as the full screen width by 150 units, plus the screen height
 * left after removing two such bars.
 */
using UnityEngine;

namespace FUI
{
    internal static class Screens
    {
        public const float cLetterboxHeight = 150f;

        public static Vector2 LetterboxSize { get { return new Vector2(Futile.Screen.Width, cLetterboxHeight); } }
        public static float ScreenHeightMinusLetterboxes { get { return Futile.Screen.Height-cLetterboxHeight-cLetterboxHeight; } }
    }
}
