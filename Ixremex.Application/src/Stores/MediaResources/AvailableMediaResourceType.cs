/*
 * Immutable description of one importable media kind, set once through the constructor; Label
 * joins name and extensions, so Image with .png reads Image (.png).
 */
namespace Ixremex.Application.Stores.MediaResources
{
    public class AvailableMediaResourceType
    {
        public MediaResourceType Type { get; }
        public string Name { get; }
        public string Extensions { get; }
        public string FileFilter { get; }

        public string Label => $"{Name} ({Extensions})";

        public AvailableMediaResourceType(MediaResourceType type, string name, string extensions, string fileFilter)
        {
            Type = type;
            Name = name;
            Extensions = extensions;
            FileFilter = fileFilter;
        }
    }
}
