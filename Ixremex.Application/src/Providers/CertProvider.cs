/*
 * Loads a named embedded resource from the entry assembly and returns its bytes, or an empty array
 * if it is missing; CameraService passes these bytes to LicenseManager.LoadLicense for every
 * license check.
 */
using System;
using System.IO;

namespace Ixremex.Application.Providers;

public static class CertProvider
{
     public static byte[] GetPublicKey()
    {
        var key = "Ixremex.UI.Wpf.Cert.publicKey.pub";
        var assembly = System.Reflection.Assembly.GetEntryAssembly();

        using var stream = assembly.GetManifestResourceStream(key);
        if (stream == null)
        {
            return Array.Empty<byte>();; // Handle the case where the resource stream is not found
        }

        using var memoryStream = new MemoryStream();
        stream.CopyTo(memoryStream);
        return  memoryStream.ToArray();
    }
}
