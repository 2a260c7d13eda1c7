using System;

namespace AlnoVel.Core
{
    /// <summary>
    /// Executed when an analysis has completed.
    /// </summary>
    public delegate void AnalysisCompletedEventHandler(object sender, EventArgs args);
}
