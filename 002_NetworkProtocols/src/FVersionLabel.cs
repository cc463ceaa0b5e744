/*
 * A small label that shows the version string and refreshes it from FVersionInfo every time it is
 * added to the stage, so it reflects Init once that has run.
 */
using TangoSim;
using UnityEngine;

public class FVersionLabel : FLabel {
    public static Vector2 cVersionLabelSize = new Vector2(500f, 48f);

    public FVersionLabel()
        : base("Plain", string.Empty, 24f, true, true, false) {
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
        this.Text = FVersionLabel.GetVersionString();
    }

    public static string GetVersionString() {
        string versionString = FVersionInfo.GetVersionString();
        return versionString;
    }
}
