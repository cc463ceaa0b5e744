/*
 * Provides a hint that its own checks never raise: Evaluate always returns false and Validate
 * always returns true. SetData supplies a title key, a body key and an avatar, and each replaces
 * the base text when it is not empty.
 */
using System;
using System.Linq;
using TangoSim;

public class FDynamicHint_ManualHint : FDynamicHint
{
    protected string mTitle = string.Empty;
    protected string mBody = string.Empty;
    protected string mAvatar = string.Empty;
    
    public FDynamicHint_ManualHint(
        string name,
        string clientActionName,
        FVisWorld visWorld,
        bool onlyShowOnce = true,
        bool ignoreHintBandwidthCheck = false,
        FDynamicHintManager.HintLevel hintLevel = FDynamicHintManager.HintLevel.Regular )
            : base(name, clientActionName, visWorld, onlyShowOnce, ignoreHintBandwidthCheck, hintLevel) {}

    public void SetData(string title, string body, string avatar)
    {
        mTitle = title;
        mBody = body;
        mAvatar = avatar;
    }

    public override bool Evaluate()
    {
        return false;
    }

    public override bool Validate()
    {
        return true;
    }

    public override string GetLocHintTitle()
    {
        string s = base.GetLocHintTitle();
        if (!string.IsNullOrEmpty(mTitle))
        {
            // The title is looked up through FLoc; an empty mTitle keeps the base title.
            s = FLoc.GetString(mTitle, false);
        }
        return s;
    }

    public override string GetLocHintMessage()
    {
        // With an empty or null body the raw mBody is returned, not a base message.
        string s = mBody;
        if (!string.IsNullOrEmpty(mBody))
        {
            s = FLoc.GetString(mBody, false);
        }
        return s;
    }

    public override string GetRecipientAvatar()
    {
        string s = base.GetRecipientAvatar();
        if (!string.IsNullOrEmpty(mAvatar))
        {
            // Appends the extension unless it is already present: for example, "guide" becomes
            // "guide.png" while "guide.png" stays unchanged.
            s = mAvatar.Contains(".png") ? mAvatar : mAvatar + ".png";
        }
        return s;
    }
}
