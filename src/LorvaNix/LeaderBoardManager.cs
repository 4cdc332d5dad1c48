/*
 * Signs the player in to Google Play Games and, once signed in, reports scores and achievements.
 * InitLeaderBoard may start sign-in by itself, and the show-UI methods start it when needed and
 * wait up to five seconds before opening the platform UI. Increments are queued by
 * IncrementAchievement and only sent by PostIncrementAchievements, which queues failed ones again.
 * Each reporting method does nothing unless Authenticated is true.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LorvaNix;

namespace LorvaNix
{
    public class LeaderBoardManager : MonoBehaviour
    {
        public static LeaderBoardManager Instance;     

        public string leaderBoardIDAndroid;
        public string leaderBoardIDiOS;

        /// <summary>
        /// True only while a sign-in request is pending, so Authenticate refuses to start a second,
        /// overlapping one.
        /// </summary>
        private bool mAuthenticating = false;
        /// <summary>
        /// Highest score confirmed by a successful report; scores equal or lower are not sent
        /// again.
        /// </summary>
        private int mHighestPostedScore = 0;
        /// <summary>
        /// Set while the matching delayed coroutine is polling, so CancelLeaderboardsCoroutines
        /// stops only one that is running.
        /// </summary>
        private bool waitingForLeaderboard = false;
        private bool waitingForAchievements = false;

        /// <summary>
        /// Only confirmed unlocks are added, so an unlock whose report failed is tried again on a
        /// later call.
        /// </summary>
        private Dictionary<string, bool> mUnlockedAchievements = new Dictionary<string, bool>();
        /// <summary>
        /// Steps per achievement ID waiting to be sent; entries add up, e.g. queuing 2 then 3 for
        /// one ID holds 5.
        /// </summary>
        private Dictionary<string, int> mPendingIncrements = new Dictionary<string, int>();

        void Awake()
        {
            Instance = this;
        }

        public void InitLeaderBoard(InitData data)
        {
            mAuthenticating = false;
            // Signs in automatically after an earlier successful sign-in (SignOut clears that
            // flag) or when the start count is zero.
            if (PrefsCenter.LeaderboardAutoAuth || PrefsCenter.AppStartCount == 0) Authenticate();
        }       

        public void Authenticate()
        {
            if (Authenticated || mAuthenticating)
            {
                Debug.LogWarning("Ignoring repeated call to Authenticate().");
                return;
            }

            // Activation makes the Play Games platform the Social.Active implementation, which the
            // cast below and the later Social calls rely on.
            PlayGamesPlatform.Activate();

            ((PlayGamesPlatform)Social.Active).SetDefaultLeaderboardForUI(leaderBoardIDAndroid);

            // Sign in to Google Play Games
            mAuthenticating = true;
            Social.localUser.Authenticate((bool success) =>
            {
                // Cleared on success and failure alike, so a failed sign-in can be retried.
                mAuthenticating = false;
                if (success)
                {
                    Debug.Log("Login successful!");
                    PrefsCenter.LeaderboardAutoAuth = true;
                }
                else
                {
                    Debug.LogWarning("Failed to sign in with Google Play Games.");
                }

            });
        }

        public void UnlockAchievement(string achId)
        {
            // if already unlocked, don't bother.
            if (Authenticated && !mUnlockedAchievements.ContainsKey(achId))
            {
                Social.ReportProgress(achId, 100, (bool success) =>
                {
                    if (success) mUnlockedAchievements[achId] = true;
                });
            }
        }

        public void IncrementAchievement(string achId, int steps)
        {
            if (mPendingIncrements.ContainsKey(achId))
            {
                steps += mPendingIncrements[achId];
            }
            mPendingIncrements[achId] = steps;
        }

        public bool Authenticating
        {
            get { return mAuthenticating; }
        }

        public bool Authenticated
        {
            get { return Social.Active.localUser.authenticated; }
        }

        public void SignOut()
        {
            ((PlayGamesPlatform)Social.Active).SignOut();
            PrefsCenter.LeaderboardAutoAuth = false;
        }

        public void ShowLeaderboardUI()
        {
            // Started by name because StopCoroutine with a string, as in
            // CancelLeaderboardsCoroutines, only stops coroutines started that way.
            if(Authenticated)Social.ShowLeaderboardUI();
            else StartCoroutine("DelayedShowLeaderboardUI");
        }

        /// <summary>
        /// Polls once per frame for at most five seconds of realtimeSinceStartup, which ignores the
        /// time scale; if sign-in hasn't finished by then, nothing is shown.
        /// </summary>
        IEnumerator DelayedShowLeaderboardUI()
        {            
            Authenticate();
            
            waitingForLeaderboard = true;

            float startTime = Time.realtimeSinceStartup;
            float currentTime = startTime;
            while (!Authenticated && (currentTime - startTime < 5.0f))
            {
                currentTime = Time.realtimeSinceStartup;
                yield return null;
            }

            waitingForLeaderboard = false;

            if (Authenticated) Social.ShowLeaderboardUI();

            yield return null;
        }

        public void ShowAchievementsUI()
        {
            if (Authenticated) Social.ShowAchievementsUI();
            else StartCoroutine("DelayedShowAchievementsUI");
        }

        /// <summary>
        /// Same wait as DelayedShowLeaderboardUI, ending in the achievements UI.
        /// </summary>
        IEnumerator DelayedShowAchievementsUI()
        {
            Authenticate();

            waitingForAchievements = true;

            float startTime = Time.realtimeSinceStartup;
            float currentTime = startTime;
            while (!Authenticated && (currentTime - startTime < 5.0f))
            {
                currentTime = Time.realtimeSinceStartup;
                yield return null;
            }

            waitingForAchievements = false;

            if (Authenticated) Social.ShowAchievementsUI();

            yield return null;
        }

        public void CancelLeaderboardsCoroutines()
        {              
            if (waitingForLeaderboard) StopCoroutine("DelayedShowLeaderboardUI");
            if (waitingForAchievements) StopCoroutine("DelayedShowAchievementsUI");
        }
        

        public void PostIncrementAchievements()
        {
            if (Authenticated)
            {
                // Pending steps are sent from a copy and cleared first; steps that fail to send are
                // added back, so they wait for a later call.
                Dictionary<string, int> sending = new Dictionary<string, int>(mPendingIncrements);
                mPendingIncrements.Clear();
                foreach(string achId in sending.Keys)
                {
                    int steps = sending[achId];
                    ((PlayGamesPlatform)Social.Active).IncrementAchievement(achId, steps, (bool success) =>
                    {
                        // Going through IncrementAchievement adds to steps queued meanwhile: 3
                        // failed steps plus 2 new ones leave 5 pending.
                        if (!success) IncrementAchievement(achId, steps);
                    });                   
                }
            }
        }

        public void PostToLeaderboard(int newScore)
        {
            if (Authenticated && newScore > mHighestPostedScore)
            {
                Social.ReportScore(newScore, leaderBoardIDAndroid,
                    (bool success) =>
                    {
                        // Checked again because callbacks may arrive out of order, so a lower
                        // score that succeeds later can't lower the recorded best.
                        if (success && newScore > mHighestPostedScore) mHighestPostedScore = newScore;
                    });
            }
            else
            {
                Debug.LogWarning("Not reporting score, auth = " + Authenticated + " " + newScore
                                 + " <= " + mHighestPostedScore);
            }
        }
    }
}
