// Stand-in for the Google Play Games sign-in service (not the real service): a local platform
// that Activate makes Social.Active, with sign-out and step achievements.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : LocalPlatform
    {
        public static void Activate()
        {
            if (!(Social.Active is PlayGamesPlatform))
                Social.Active = new PlayGamesPlatform();
        }

        public void SetDefaultLeaderboardForUI(string leaderboardID)
        {
            leaderboardForUI = leaderboardID;
        }

        public void SignOut()
        {
            signedIn = false;
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            if (signedIn)
            {
                double done;
                achievements.TryGetValue(achievementID, out done);
                achievements[achievementID] = done + steps;
            }
            callback(signedIn);
        }
    }
}
