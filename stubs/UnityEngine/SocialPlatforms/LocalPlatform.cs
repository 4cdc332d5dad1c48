// Stand-in for Unity's engine (not the real engine): a social platform kept in memory. Sign-in
// succeeds; scores and achievements are kept only while signed in; the UIs print what is kept.
using System;
using System.Collections.Generic;

namespace UnityEngine.SocialPlatforms
{
    public class LocalPlatform : ISocialPlatform, ILocalUser
    {
        protected bool signedIn;
        protected string leaderboardForUI;
        public Dictionary<string, List<long>> scores = new Dictionary<string, List<long>>();
        public Dictionary<string, double> achievements = new Dictionary<string, double>();

        public ILocalUser localUser
        {
            get { return this; }
        }

        public bool authenticated
        {
            get { return signedIn; }
        }

        public void Authenticate(Action<bool> callback)
        {
            signedIn = true;
            callback(true);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (signedIn)
                achievements[achievementID] = progress;
            callback(signedIn);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (signedIn)
            {
                if (!scores.ContainsKey(board))
                    scores[board] = new List<long>();
                scores[board].Add(score);
            }
            callback(signedIn);
        }

        public void ShowAchievementsUI()
        {
            Console.WriteLine("Achievements:");
            foreach (KeyValuePair<string, double> achievement in achievements)
                Console.WriteLine("  " + achievement.Key + ": " + achievement.Value);
        }

        // Shows the board chosen for the UI, or every board when none is chosen.
        public void ShowLeaderboardUI()
        {
            Console.WriteLine("Leaderboard:");
            foreach (KeyValuePair<string, List<long>> board in scores)
            {
                if (leaderboardForUI == null || board.Key == leaderboardForUI)
                    Console.WriteLine("  " + board.Key + ": " + string.Join(", ", board.Value));
            }
        }
    }
}
