/*
 * Logo layout for the stream view: six optional slots, with LogosVisible defaulting to true, which
 * also holds when saved JSON lacks the property.
 */
using Ixremex.Application.Stores.MediaResources;

namespace Ixremex.Application.Stores.Scenes
{
    public class StreamScene
    {
        public bool LogosVisible { get; set; } = true;
        public MediaResource LogoSlot1 { get; set; }
        public MediaResource LogoSlot2 { get; set; }
        public MediaResource LogoSlot3 { get; set; }
        public MediaResource LogoSlot4 { get; set; }
        public MediaResource LogoSlot5 { get; set; }
        public MediaResource LogoSlot6 { get; set; }
    }
}
