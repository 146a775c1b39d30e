/*
 * Lists the Basler cameras that pylon's CameraFinder reports and maps each camera's info fields to
 * a discovered-camera record. A null result from the finder is treated as an empty list.
 */
using Basler.Pylon;

using RecEngine.Engine.Abstractions.Discovery;

using System;
using System.Collections.Generic;
using System.Linq;

namespace RecEngine.VendorLibs.Basler.Discovery;

public sealed class BaslerDiscoveryService : IDiscoveryService
{
    public IEnumerable<DiscoveredCamera> FindCameras()
    {
        try
        {
            var cameraInfos = CameraFinder.Enumerate() ?? new List<ICameraInfo>();

            // Select is lazy, so the info lookups run when the caller enumerates the result, after
            // this try block has been left.
            return cameraInfos.Select(camera =>
                   new BaslerDiscoveredCamera(
                          serialNumber: camera[CameraInfoKey.SerialNumber],
                          name: camera[CameraInfoKey.FriendlyName],
                          interfaceType: camera[CameraInfoKey.DeviceType],
                          model: camera[CameraInfoKey.ModelName],
                          vendor: camera[CameraInfoKey.VendorName]
                   ));
        }

        catch (Exception)
        {
            // A failure during the enumeration call yields an empty sequence rather than an
            // exception.
            return Enumerable.Empty<BaslerDiscoveredCamera>();
        }
    }
}
