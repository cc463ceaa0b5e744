/*
 * Row in the server's game list that shows a game's name and map details and joins the game when
 * tapped. A game whose client build number differs from this build uses the disabled colours,
 * shows the raw map name with a version-mismatch note, and ignores taps. A matching game shows the
 * localised map title, or the raw map name if there is none, tagged PVP or Co-Op by map name. A
 * game that allows cheats gets a cheats note either way. Tapping a matching row connects to the
 * game and detaches the list panel.
 */
using System;
using TangoSim;
using UnityEngine;
using Color = UnityEngine.Color;

/// <summary>
/// An entry in the list of available games on the server.
/// </summary>
public class FUISimGameListEntry : FUIScrollListItem {
    public static readonly Vector2 cBackgroundSize = new Vector2(568f, 150f);
    /// <summary>
    /// Background size plus 8 on each axis gives 576x158. The background is docked at this entry
    /// size, not at cBackgroundSize.
    /// </summary>
    public static readonly Vector2 cEntrySize = new Vector2(FUISimGameListEntry.cBackgroundSize.x + 8f, FUISimGameListEntry.cBackgroundSize.y + 8f);
    public static readonly Color cNameColor = FUtil.ColorFromHex("8679e6");
    public static readonly Color cNameColorDisabled = FUtil.ColorFromHex("6b6a73");
    public static readonly Color cDetailsColor = FUtil.ColorFromHex("ffffff");
    public static readonly Color cDetailsColorDisabled = FUtil.ColorFromHex("5a5a5a");

    public const float cEntryBorderSize = 4.0f;

    protected FUICollider mCollider;

    protected FSlicedSprite mBackground;
    protected FLabel mGameName;
    protected FLabel mGameDetails;

    protected FPanelSimGameList mPanelSimGameListEntryParent;

    /// <summary>
    /// The game information dictionary.
    /// </summary>
    protected FSimGameInfo mGameInfo;

    public FUISimGameListEntry(FPanelSimGameList parent, FSimGameInfo gameInfo) {
        mPanelSimGameListEntryParent = parent;
        mGameInfo = gameInfo;

        mCollider = new FUICollider("GameListEntryCollider", false);
        mCollider.SetParent(this);
        mCollider.AddSignalRelease(HandleRelease);
        mCollider.ExpandToFill(this);

        mBackground = new FSlicedSprite("BlackSquare.png", -1);
        mBackground.SetParent(this);
        mBackground.DockInside(this, InnerDock.Center, cEntrySize);

        mGameName = new FLabel("DefaultStyle", gameInfo.GameName, 72, true, true, false);
        mGameName.SetParent(this);
        mGameName.Color = mGameInfo.ClientBuildNumber == FVersionInfo.CoreBuildNumber ? cNameColor : cNameColorDisabled;
        mGameName.Justify(FNode.Sides.Left, FNode.Sides.Top);
        // The name is inset 10 from each side of the background and sits between offsets -12 and
        // -98 from the background's top.
        mGameName.DockCustom(mBackground, HorizSide.Left, 10, mBackground, HorizSide.Right, -10, mBackground, VertSide.Top, -12, mBackground, VertSide.Top, -98);

        string mapNameIfMismatch = string.Format("{0} ({1})", mGameInfo.MapName, FLoc.Format("GameServer.VersionMismatch", mGameInfo.ClientBuildNumber));
        string mapTitle = FLoc.GetString(mGameInfo.MapName + ".Title", false);
        if (string.IsNullOrEmpty(mapTitle)) {
            mapTitle = mGameInfo.MapName;
        }
        // Both tests use Contains on the raw map name, so PVP wins if both appear.
        if (mGameInfo.MapName.Contains("MapPVP")) {
            mapTitle = mapTitle + " (PVP)";
        } else if (mGameInfo.MapName.Contains("MapCoOp")) {
            mapTitle = mapTitle + " (Co-Op)";
        }
        // Despite its name, this variable holds the mismatch text when the builds differ. The
        // cheats note is added in both cases.
        string mapNameIfMatch = mGameInfo.ClientBuildNumber == FVersionInfo.CoreBuildNumber ? mapTitle : mapNameIfMismatch;
        if (mGameInfo.AllowCheats) {
            mapNameIfMatch = mapNameIfMatch + " (CHEATS ENABLED)";
        }

        mGameDetails = new FLabel("DefaultStyle", mapNameIfMatch, 48, true, true, false);
        mGameDetails.SetParent(this);
        mGameDetails.Color = mGameInfo.ClientBuildNumber == FVersionInfo.CoreBuildNumber ? cDetailsColor : cDetailsColorDisabled;
        mGameDetails.ClipAndWrap(true);
        mGameDetails.Justify(FNode.Sides.Left, FNode.Sides.Top);
        // The details run from the name's bottom to the background's bottom and are clipped and
        // wrapped to fit.
        mGameDetails.DockCustom(mBackground, HorizSide.Left, 10, mBackground, HorizSide.Right, -10, mGameName, VertSide.Bottom, 0, mBackground, VertSide.Bottom, 4);

        ItemSize = cEntrySize;
    }

    /// <summary>
    /// Only the row's own collider is linked to the container collider.
    /// </summary>
    public override void SetParentContainerCollider(FUICollider parentCollider) {
        if (mCollider != null) {
            mCollider.SetParentContainerCollider(parentCollider);
        }
    }

    public override void Layout() {
    }

    /// <summary>
    /// Mismatched builds make the tap do nothing, and a null game info does too. Otherwise a
    /// connection is created from the game's IP, port and ids. The parent list panel is then
    /// detached and its constraints removed.
    /// </summary>
    protected void HandleRelease(FUICollider collider, FTouch touch) {
        if (mGameInfo != null) {
            if (mGameInfo.ClientBuildNumber != FVersionInfo.CoreBuildNumber) {
                return;
            }

            GameServerClient gameServerClient = FPageGameMode.GetGameServerClient();
            FSimGameConnectionHelper.CreateAndConnect(this.mGameInfo.IP, this.mGameInfo.Port, this.mGameInfo.ClientGuid, gameServerClient, this.mGameInfo.GameGuid);
            this.mPanelSimGameListEntryParent.Unparent();
            this.mPanelSimGameListEntryParent.RemoveConstraints();
        }
    }
}
