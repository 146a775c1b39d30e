using System.Collections.Generic;

namespace RecEngine.Engine.Abstractions.Discovery;

public interface IDiscoveryService
{
    /// <summary>
    /// Never throws; empty when the search fails.
    /// </summary>
    IEnumerable<DiscoveredCamera> FindCameras();
}
