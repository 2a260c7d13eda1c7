/*
 * Grasshopper component contract adding one parameterless DoWork method.
 */
using System.Collections.Concurrent;
using Grasshopper.Kernel;
using GH_IO.Serialization;

namespace AlnoVel.Grasshopper.Components
{
    public interface IAsyncComponent : IGH_Component
    {
        void DoWork();
    }
}
