using System;

namespace AlnoVel.Core
{
    /// <summary>
    /// Executed when geometry data is requested.
    /// </summary>
    public delegate void GeometriesRequestedEventHandler(object sender, EventArgs args);
}
