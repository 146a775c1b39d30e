/*
 * One imported media file record; the store rebuilds Path from Id and Extension on every load.
 */
using System;

namespace Ixremex.Application.Stores.MediaResources
{
    public class MediaResource
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public MediaResourceType Type { get; set; }
        public string Path { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
    }
}
