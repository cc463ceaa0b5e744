/*
 * Shows a unit's action points by turning on at most one of three preset GameObjects, and shows
 * one selection marker chosen by the unit's relation to the controlling player. Awake starts the
 * display at two points and hides all three selection markers. SetActionPoints and SetSelected
 * each return early when the requested value equals the stored one. Selection markers fade in and
 * out over fixed 0.2 second constants through the material helper extension methods.
 */
using UnityEngine;
using TangoSim;

public class FUnitActionPointsIndicatorOld : MonoBehaviour
{

    public GameObject ActionPoints1;
    public GameObject ActionPoints2;
    public GameObject ActionPoints3;
    public GameObject SelectionSelf;
    public GameObject SelectionAlly;
    public GameObject SelectionEnemy;

    public const float cFadeInTime = 0.2f;
    public const float cFadeOutTime = 0.2f;

    protected int mNumberActionPoints;
    protected FSimPlayer.Alliances mSelectionState;

    public void Awake ()
    {
        // mNumberActionPoints starts at 0, so calling with 2 passes the equality check and sets
        // the first display; calling with 0 here would return early and leave the scene's own
        // active states untouched.
        SetActionPoints(2);
        SelectionSelf.SetActive(false);
        SelectionAlly.SetActive(false);
        SelectionEnemy.SetActive (false);
    }

    /// <summary>
    /// Each object stands for a whole count rather than one pip: 1 shows only ActionPoints1, 2
    /// shows only ActionPoints2, and 3 or more, or any negative value, shows only ActionPoints3.
    /// </summary>
    public void SetActionPoints(int activeCount)
    {
        if(mNumberActionPoints == activeCount)
        {
            return;
        }

        mNumberActionPoints = activeCount;

        if(mNumberActionPoints == 0)
        {
            ActionPoints1.SetActive(false);
            ActionPoints2.SetActive(false);
            ActionPoints3.SetActive(false);
        }
        else if(mNumberActionPoints == 1)
        {
            ActionPoints1.SetActive(true);
            ActionPoints2.SetActive(false);
            ActionPoints3.SetActive(false);
        }
        else if(mNumberActionPoints == 2)
        {
            ActionPoints1.SetActive(false);
            ActionPoints2.SetActive(true);
            ActionPoints3.SetActive(false);
        }
        else
        {
            ActionPoints1.SetActive(false);
            ActionPoints2.SetActive(false);
            ActionPoints3.SetActive(true);
        }
    }

    public void EnableSelection(GameObject selectionObject)
    {
        selectionObject.SetActive(true);
        selectionObject.StopAllMaterialHelperTweens();
        selectionObject.FadeAlphaRecursive(cFadeInTime, 0.0f, 1.0f);
    }

    public void DisableSelection(GameObject selectionObject)
    {
        // Objects already hidden are skipped, so no fade-and-disable tween is started on them.
        if(!selectionObject.activeInHierarchy)
        {
            return;
        }

        selectionObject.StopAllMaterialHelperTweens();
        selectionObject.FadeAlphaRecursiveAndDisable(cFadeOutTime, 0.0f);
    }

    /// <summary>
    /// mSelectionState starts at the enum's zero value, so a first call passing that value returns
    /// without touching any marker.
    /// </summary>
    public void SetSelected(FSimPlayer.Alliances controlPlayerRelation)
    {
        if(mSelectionState == controlPlayerRelation)
        {
            return;
        }

        switch(controlPlayerRelation)
        {
            case FSimPlayer.Alliances.None:
            {
                DisableSelection (SelectionSelf);
                DisableSelection (SelectionAlly);
                DisableSelection (SelectionEnemy);
                break;
            }
            case FSimPlayer.Alliances.Self:
            {
                EnableSelection (SelectionSelf);
                DisableSelection (SelectionAlly);
                DisableSelection (SelectionEnemy);
                break;
            }
            case FSimPlayer.Alliances.Ally:
            {
                DisableSelection (SelectionSelf);
                EnableSelection (SelectionAlly);
                DisableSelection (SelectionEnemy);
                break;
            }
            // Neutral units share the enemy marker.
            case FSimPlayer.Alliances.Enemy:
            case FSimPlayer.Alliances.Neutral:
            {
                DisableSelection (SelectionSelf);
                DisableSelection (SelectionAlly);
                EnableSelection (SelectionEnemy);
                break;
            }
            default:
                break;
        }

        // Stored even for values that reach the default branch, so repeating them returns early.
        mSelectionState = controlPlayerRelation;
    }



}
