/*
 * Kinds of media resource: a still image or a video.
 */
namespace Ixremex.Application.Stores.MediaResources
{
    public enum MediaResourceType
    {
        Image,
        Video
    }
}
