/*
 * Registers CameraService as the one shared ICameraService in the LightInject container and
 * returns the registry so calls can be chained.
 */
using LightInject;
using Ixremex.Application.Services.VideoDeviceManager;

namespace Ixremex.Application;

public static class ModuleConfig
{
    public static IServiceRegistry RegisterApplication(this IServiceRegistry services) =>
        services.RegisterSingleton<ICameraService, CameraService>();
}
