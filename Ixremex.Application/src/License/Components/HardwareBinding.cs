/*
 * Immutable hardware part of a license payload: when IsHardwareBounded is false LicenseManager
 * skips the hardware check, otherwise Cid and Msn must both match this machine.
 */
namespace Ixremex.Application.License.Components
{
    public class HardwareBinding
    {
        public bool IsHardwareBounded { get; }
        public string Cid { get; }

        public string Msn { get; }

        private HardwareBinding()
        {
        }

        public HardwareBinding(bool isHardwareBounded, string cid, string msn)
        {
            IsHardwareBounded = isHardwareBounded;
            Cid = cid;
            Msn = msn;
        }
    }
}
