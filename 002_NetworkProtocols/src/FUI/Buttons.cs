/*
 * Builds preconfigured FUI buttons from a string ID. Each factory creates the button, sets its
 * background sprite, attaches the release handler when one is given, sets focus behaviour and sets
 * the label text. Label text comes from FLoc, and the raw ID is shown when the lookup returns null
 * or empty. Layout sizes and offsets for HUD and back buttons are exposed as vectors built fresh
 * on each read. LayoutAndStackButton then places a finished button into an FNodeStack.
 */
using System;
using System.Text;

using UnityEngine;

namespace FUI
{
    internal static class Buttons
    {
        private const float cHUDSquareButtonSize = 72f;
        private const float cBackButtonOffset = 32f;
        private const float cHUDSquareButtonOffset = 16f;

        private const string cButtonFont = "DefaultStyleStroke";
        private const float cButtonPointSize = 36f;
        /// <summary>
        /// A static readonly Color is read once when the class initializes, so later palette
        /// changes to UIBody do not reach buttons coloured through this field.
        /// AllocateStandardButton2 instead asks FColorNames on every call.
        /// </summary>
        private readonly static Color cButtonForegroundColor = Colors.UIBody;

        private const float cBackButtonSize = 72f;

        /// <summary>
        /// Each highlight texture names the same file as its plain one, so focusing a standard
        /// button leaves its background sprite unchanged.
        /// </summary>
        private const string cButtonBackgroundTextureBlue = "SpindleButtonBlue.png";
        private const string cButtonBackgroundTextureHighlightBlue = "SpindleButtonBlue.png";
        private const string cButtonBackgroundTextureGreen = "SpindleButtonGreen.png";
        private const string cButtonBackgroundTextureHighlightGreen = "SpindleButtonGreen.png";
        private const string cButtonBackgroundTextureRed = "SpindleButtonRed.png";
        private const string cButtonBackgroundTextureHighlightRed = "SpindleButtonRed.png";

        private const string cBuyPackButtonFont = "DefaultStyleLight";
        private const float cBuyPackButtonPointSize = 36f;

        public static Vector2 HUDSquareButtonSize { get { return new Vector2(cHUDSquareButtonSize, cHUDSquareButtonSize); } }
        public static Vector2 HUDSquareButtonOffset { get { return new Vector2(cHUDSquareButtonOffset, cHUDSquareButtonOffset); } }

        /// <summary>
        /// Y is negated, giving (32, -32).
        /// </summary>
        public static Vector2 BackButtonOffset { get { return new Vector2(cBackButtonOffset, -cBackButtonOffset); } }
        public static Vector2 BackButtonSize { get { return new Vector2(cBackButtonSize, cBackButtonSize); } }

        public static Color ButtonForegroundColor { get { return cButtonForegroundColor; } }
        public static string  ButtonFont { get { return cButtonFont; } }
        public static float ButtonPointSize { get { return cButtonPointSize; } }

        /// <summary>
        /// Passes wantsFocus as false and leaves the colour at its blue default.
        /// </summary>
        public static FUIButton AllocateStandardButton(string stringId, Action<FUIButton, FTouch> onRelease)
        {
            return AllocateStandardButton(stringId, onRelease, false);
        }

        public static FUIButton AllocateStandardButton(string stringId, Action<FUIButton, FTouch> onRelease, Boolean wantsFocus = false, StandardButtonBackgroundColor backgroundColor = StandardButtonBackgroundColor.cBlue)
        {
            // The node name is "Button_" plus the ID, so ID "Play" gives "Button_Play".
            FUIButton button = new FUIButton("Button_"+stringId);

            // Any value other than green or red falls through to the blue textures, including
            // values cast from integers that match no member.
            switch (backgroundColor)
            {
                case StandardButtonBackgroundColor.cGreen:
                    button.SetBackground(cButtonBackgroundTextureGreen);
                    button.NonFocusBackgroundSprite = cButtonBackgroundTextureGreen;
                    button.FocusBackgroundSprite = cButtonBackgroundTextureHighlightGreen;
                    break;
                case StandardButtonBackgroundColor.cRed:
                    button.SetBackground(cButtonBackgroundTextureRed);
                    button.NonFocusBackgroundSprite = cButtonBackgroundTextureRed;
                    button.FocusBackgroundSprite = cButtonBackgroundTextureHighlightRed;
                    break;
                case StandardButtonBackgroundColor.cBlue:
                default:
                    button.SetBackground(cButtonBackgroundTextureBlue);
                    button.NonFocusBackgroundSprite = cButtonBackgroundTextureBlue;
                    button.FocusBackgroundSprite = cButtonBackgroundTextureHighlightBlue;
                    break;
            }


            button.SetForegroundColor(ButtonForegroundColor);

            // A null handler is accepted, and the button is then created with no release action.
            if (onRelease != null)
            {
                button.AddHandleRelease(onRelease);
            }

            button.WantsFocus = wantsFocus;

            // FLoc is called with true here and in both buy-pack lookups, but with false in the
            // toggle factory. An ID with no translation, such as "Play", is shown as "Play".
            string localizedStringIfAvailable = FLoc.GetString(stringId, true);
            string stringForDisplay = string.IsNullOrEmpty(localizedStringIfAvailable) ? stringId : localizedStringIfAvailable;
            button.SetText(stringForDisplay, cButtonFont, cButtonPointSize, 14f);

            return button;
        }

        /// <summary>
        /// use this one instead to not have focus overlays
        /// </summary>
        /// <param name="stringId"></param>
        /// <param name="onRelease"></param>
        /// <returns></returns>
        public static FUIButton AllocateStandardButton2(string stringId, Action<FUIButton, FTouch> onRelease)
        {
            return AllocateStandardButton2(stringId, onRelease, false);
        }

        /// <summary>
        /// Differs from the first factory in its "Button." name prefix, its blue-only background
        /// and its empty focus and non-focus sprite names. It also fetches its foreground colour
        /// from FColorNames at call time.
        /// </summary>
        public static FUIButton AllocateStandardButton2(string stringId, Action<FUIButton, FTouch> onRelease, Boolean wantsFocus)
        {
            FUIButton button = new FUIButton("Button."+stringId);

            button.SetBackground(cButtonBackgroundTextureBlue);
            button.FocusBackgroundSprite = string.Empty;
            button.NonFocusBackgroundSprite = string.Empty;

            button.SetForegroundColor(FColorNames.Get("UIBody"));

            if (onRelease != null)
            {
                button.AddHandleRelease(onRelease);
            }

            button.WantsFocus = wantsFocus;

            string localizedStringIfAvailable = FLoc.GetString(stringId, true);
            string stringForDisplay = string.IsNullOrEmpty(localizedStringIfAvailable) ? stringId : localizedStringIfAvailable;
            button.SetText(stringForDisplay, cButtonFont, cButtonPointSize, 14f);

            return button;
        }

        /// <summary>
        /// Uses the light font with the caller's point size, width and offset, and lebelOnLeft
        /// chooses the label's side. The toggle starts with Checked set to initialValue and its
        /// text in the given colour.
        /// </summary>
        public static FUIToggleButton AllocateToggleButton(string stringId, bool initialValue, float textPointSize, float textWidth, float textOffset, Action<FUIButton, FTouch> handler, Color color, bool lebelOnLeft = true, bool debugMe = false)
        {
            FUIToggleButton button = new FUIToggleButton("Button_"+stringId);
            button.SetDebugMeRecursive(debugMe);
            button.SetForeground("ButtonOn.png");
            button.SetForegroundUnchecked("ButtonOff.png");

            button.AddHandleRelease(handler);

            string localizedStringIfAvailable = FLoc.GetString(stringId, false);
            string stringForDisplay = string.IsNullOrEmpty(localizedStringIfAvailable) ? stringId : localizedStringIfAvailable;
            button.SetText(stringForDisplay, cBuyPackButtonFont, textPointSize, textWidth, lebelOnLeft, textOffset);
            button.Checked = initialValue;
            button.SetTextColor(color);

            return button;
        }

        /// <summary>
        /// Places two localized labels on one background. The pack name is wrapped and justified to
        /// the bottom-left on the button itself. The cost sits in a child FLabel stretched over the
        /// whole button and justified to the top.
        /// </summary>
        public static FUIButton AllocateBuyPackButton(string stringId, string costStringId, Action<FUIButton, FTouch> onRelease)
        {
            FUIButton buyPackButton = new FUIButton("Button_"+stringId);

            buyPackButton.SetBackground("SpindleButtonCards.png");

            if (onRelease != null)
            {
                buyPackButton.AddHandleRelease(onRelease);
            }

            buyPackButton.WantsFocus = false;

            string localizedStringIfAvailable = FLoc.GetString(stringId, true);
            string stringForDisplay = string.IsNullOrEmpty(localizedStringIfAvailable) ? stringId : localizedStringIfAvailable;
            buyPackButton.SetText(stringForDisplay, cBuyPackButtonFont, cBuyPackButtonPointSize, 14f);
            buyPackButton.SetTextWrap(true);
            buyPackButton.JustifyText(FNode.Sides.Left, FNode.Sides.Bottom);

            string localizedCostStringIfAvailable = FLoc.GetString(costStringId, true);
            string costStringForDisplay = string.IsNullOrEmpty(localizedCostStringIfAvailable) ? costStringId : localizedCostStringIfAvailable;

            FLabel foreground = new FLabel("cost_string", cBuyPackButtonFont, costStringForDisplay, cBuyPackButtonPointSize, true, true);
            foreground.SetParent(buyPackButton);
            foreground.ExpandToFill(buyPackButton);
            foreground.JustificationY = FNode.Sides.Top;

            return buyPackButton;
        }

        /// <summary>
        /// Takes no ID, so its node name is fixed. It starts with empty text in the UITitle colour.
        /// </summary>
        public static FUIButton AllocatePunchCardButton(Action<FUIButton, FTouch> onRelease)
        {
            FUIButton punchCardButton = new FUIButton("Button_PunchCard");

            punchCardButton.SetBackground("SpindleButtonBlue.png");

            if (onRelease != null)
            {
                punchCardButton.AddHandleRelease(onRelease);
            }

            punchCardButton.WantsFocus = false;
            punchCardButton.SetText(string.Empty, cBuyPackButtonFont, cBuyPackButtonPointSize, 14f);
            punchCardButton.SetForegroundColor(FColorNames.Get("UITitle"));
            return punchCardButton;
        }

        //how to use with stacks.  this will also do all the layouting for the button
        public static void LayoutAndStackButton(FUIButton button, FNodeStack addToStack)
        {
            // Every stacked button gets the same FPageShell.cStackButtonSize, whatever its own
            // size.
            addToStack.StackChild(button, FPageShell.cStackButtonSize);
        }

        /// <summary>
        /// Values start at 1, so default(StandardButtonBackgroundColor), which is 0, matches no
        /// named member and takes the blue default branch.
        /// </summary>
        public enum StandardButtonBackgroundColor
        {
            cBlue = 1,
            cGreen = 2,
            cRed = 3,
        }
    }
}
