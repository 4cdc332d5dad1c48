using System;

namespace LorvaNix
{
    /// <summary>
    /// Start-up settings handed to the managers by GameManager.
    /// </summary>
    [Serializable]
    public class InitData
    {
        [Serializable]
        public class RateData
        {
            /// <summary>
            /// The game start that first shows the rate panel.
            /// </summary>
            public int initialPeriod = 5;
            /// <summary>
            /// Game starts between later showings.
            /// </summary>
            public int interval = 10;
        }

        public RateData Rate = new RateData();
    }
}
