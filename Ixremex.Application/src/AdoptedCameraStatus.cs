/*
 * The two states an adopted camera can be in: plugged in or unplugged.
 */
namespace Ixremex.Application
{
    public enum AdoptedCameraStatus
    {
        Plugged,
        Unplugged
    }
}
