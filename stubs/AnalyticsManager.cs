// Stand-in for the analytics service (not the real service): each event is recorded and printed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
    public static AnalyticsManager Instance;

    public List<string> events = new List<string>();

    void Awake()
    {
        Instance = this;
    }

    void Record(string eventName)
    {
        events.Add(eventName);
        Console.WriteLine("Analytics: " + eventName);
    }

    public void Event_Rate_Rate()
    {
        Record("Rate_Rate");
    }

    public void Event_Rate_No()
    {
        Record("Rate_No");
    }

    public void Event_Rate_Later()
    {
        Record("Rate_Later");
    }

    public void Gameplay_Bonus_Change()
    {
        Record("Gameplay_Bonus_Change");
    }

    public void Gameplay_Bonus_Remove()
    {
        Record("Gameplay_Bonus_Remove");
    }
}
