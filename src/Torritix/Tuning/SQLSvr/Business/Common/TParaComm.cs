using System;

namespace Torritix.Tuning.SQLSvr.Business.Common
{
    /// <summary>
    /// Settings shared across the program. OptimizeWithDefault names the default way a statement
    /// is sent to be optimized: "PM_SQLab" (SQL rewrite) or "LabBaseline" (plan control).
    /// </summary>
    public class TParaComm
    {
        public static readonly TParaComm Instance = new TParaComm();

        /// <summary>
        /// Raised with the new value whenever OptimizeWithDefault changes.
        /// </summary>
        public static event Action<string> OnOptimizeDefaultChanged;

        private string FOptimizeWithDefault = "PM_SQLab";

        private TParaComm()
        {
        }

        public string OptimizeWithDefault
        {
            get { return FOptimizeWithDefault; }
            set
            {
                if (FOptimizeWithDefault != value)
                {
                    FOptimizeWithDefault = value;
                    Action<string> lHandler = OnOptimizeDefaultChanged;
                    if (lHandler != null)
                    {
                        lHandler(value);
                    }
                }
            }
        }
    }
}
