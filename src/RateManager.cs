/*
 * Decides from the saved game start count and rate status whether to pause the game and show the
 * rate panel, and stores the player's answer. InitRate must run first; until then ShowRatePanel
 * does nothing.
 */
using UnityEngine;
using LorvaNix;

public class RateManager : MonoBehaviour
{
    public static RateManager Instance;

    [SerializeField] bool initialized = false;

    /// <summary>
    /// These defaults are replaced by InitRate before ShowRatePanel can use them.
    /// </summary>
    private int rateInitialPeriod = 5;
    private int rateInterval = 10;

    public int gameStartCount;
    public PrefsCenter.RateUsStatus rateStatus;

    void Awake()
    {
        Instance = this;
    }

    public void InitRate(InitData initDataObj)
    {
        rateInitialPeriod = initDataObj.Rate.initialPeriod;
        rateInterval = initDataObj.Rate.interval;

        gameStartCount = PrefsCenter.GameStartCount;
        rateStatus = PrefsCenter.RateUs;

        initialized = true;
    }

    public void ShowRatePanel()
    {
        if (initialized)
        {
            gameStartCount = PrefsCenter.GameStartCount;
            rateStatus = PrefsCenter.RateUs;


            // With period 5 and interval 10, the panel shows at starts 5, 15, 25 and so on while
            // the status is None or Later; Rated and BannedToShow never match. Counts below the
            // period give a negative remainder in C#, so they never match, and an interval of zero
            // throws DivideByZeroException.
            if ((gameStartCount == rateInitialPeriod && PrefsCenter.RateUs == PrefsCenter.RateUsStatus.None)
                || ((gameStartCount - rateInitialPeriod) % rateInterval == 0 && PrefsCenter.RateUs == PrefsCenter.RateUsStatus.Later)
                || ((gameStartCount - rateInitialPeriod) % rateInterval == 0 && PrefsCenter.RateUs == PrefsCenter.RateUsStatus.None))
            {
                GameManager.Instance.PauseGame();
                GameStateParametersManager.Instance.SetTrigger("ShowRate");
            }
        }
    }

    public void ResponseRatePanel(string choice)
    {
        switch (choice)
        {
            case "Rate":
                PrefsCenter.SetRateUs(PrefsCenter.RateUsStatus.Rated);
                AnalyticsManager.Instance.Event_Rate_Rate();
                LinksManager.Instance.Rate();
                break;
            case "No":
                PrefsCenter.SetRateUs(PrefsCenter.RateUsStatus.BannedToShow);
                AnalyticsManager.Instance.Event_Rate_No();
                break;
            case "Later":
                PrefsCenter.LaterRateGameStartSaved = PrefsCenter.GameStartCount;
                PrefsCenter.SetRateUs(PrefsCenter.RateUsStatus.Later);
                AnalyticsManager.Instance.Event_Rate_Later();
                break;
            // Unknown choices become Later without saving the start count or sending an analytics
            // event.
            default:
                PrefsCenter.SetRateUs(PrefsCenter.RateUsStatus.Later);
                break;
        }

        rateStatus = PrefsCenter.RateUs;

        GameStateParametersManager.Instance.SetTrigger("HideRate");
    }
}
