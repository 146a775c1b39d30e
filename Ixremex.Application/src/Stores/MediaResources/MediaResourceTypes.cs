/*
 * Lists the media kinds offered for import: only PNG images, each with a file dialog filter
 * string.
 */
using System.Collections.Generic;

namespace Ixremex.Application.Stores.MediaResources;

public class MediaResourceTypes
{
    public static IEnumerable<AvailableMediaResourceType> AvailableMediaResourceTypes = new AvailableMediaResourceType[]
    {
        new AvailableMediaResourceType(MediaResourceType.Image, "Image", ".png", "PNG Images (*.png)|*.png"),
    };
}
