/*
 * Turns a player's presence and last logout time into localized status text and a color. In-game
 * and online share the online color. Offline is grey and, when the logout time is known, adds how
 * long ago it was. Any other value reads as Loading in grey.
 */
using NetworkProtocols;
using System;
using System.Text;
using UnityEngine;

public static class FPresenceParser
{
    /// <summary>
    /// Both out values are assigned in every branch.
    /// </summary>
    public static void GetLastLogoutString(ePlayerPresence presence, DateTime lastLogout, out string presenceText, out Color textColor)
    {
        switch (presence)
        {
            case ePlayerPresence.PlayerPresence_InGame:
                presenceText = FLoc.GetString("Presence.InGame");
                textColor = FColorNames.Get("SocialPresenceOnline");
                break;
            case ePlayerPresence.PlayerPresence_Online:
                presenceText = FLoc.GetString("Presence.Online");
                textColor = FColorNames.Get("SocialPresenceOnline");
                break;
            case ePlayerPresence.PlayerPresence_Offline:
                presenceText = FLoc.GetString("Presence.Offline");
                textColor = Color.grey;
                string offlineDuration = string.Empty;

                // DateTime.MinValue marks an unknown logout time; the text then stays plain
                // Offline.
                if (lastLogout != DateTime.MinValue)
                {
                    // Measured against UtcNow, so lastLogout must be in UTC for the gap to be
                    // right; a future time gives a negative span that matches no case.
                    TimeSpan duration = DateTime.UtcNow - lastLogout;

                    // Days above one are shown as days, so exactly one day and some hours falls
                    // through to the hour checks, which count total hours, e.g. 1 day 5
                    // hours reads as 29 hours.
                    if (duration.Days > 1)
                    {
                        offlineDuration = FLoc.Format("Generic.Days", duration.Days);
                    }
                    else if ((int)duration.TotalHours > 1)
                    {
                        offlineDuration = FLoc.Format("Generic.Hours", (int)duration.TotalHours);
                    }
                    else if (duration.Hours == 1)
                    {
                        offlineDuration = FLoc.Format("Generic.Hour", duration.Hours);
                    }
                    else if (duration.Minutes > 1)
                    {
                        offlineDuration = FLoc.Format("Generic.Minutes", duration.Minutes);
                    }
                    else if (duration.Minutes == 1)
                    {
                        offlineDuration = FLoc.GetString("Generic.LessThanAMinute");
                    }
                    else
                    {
                        offlineDuration = string.Empty;
                    }
                }

                if (!string.IsNullOrEmpty(offlineDuration))
                {
                    presenceText = FLoc.Format("Presence.LastLogout", offlineDuration);
                }

                break;
            // Any other presence value, including unknown ones, shows as Loading.
            default:
                presenceText = FLoc.GetString("Loading");
                textColor = Color.grey;
                break;
        }
    }
}
