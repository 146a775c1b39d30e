/*
 * Seven optional media slots for a placeholder view; SceneStore serializes the whole MediaResource
 * objects inside each scene rather than storing their ids.
 */
using Ixremex.Application.Stores.MediaResources;

namespace Ixremex.Application.Stores.Scenes
{
    public class PlaceholderScene
    {
        public MediaResource Background { get; set; }
        public MediaResource LogoSlot1 { get; set; }
        public MediaResource LogoSlot2 { get; set; }
        public MediaResource LogoSlot3 { get; set; }
        public MediaResource LogoSlot4 { get; set; }
        public MediaResource LogoSlot5 { get; set; }
        public MediaResource LogoSlot6 { get; set; }
    }
}
