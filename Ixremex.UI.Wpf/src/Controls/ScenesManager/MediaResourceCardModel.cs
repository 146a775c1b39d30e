/*
 * Card data for one media resource, fixed at construction; the edit and delete commands are the
 * very AsyncCommand instances passed in, so their CanExecute and behaviour come from the caller.
 */
using System;
using Ixremex.Application.Stores.MediaResources;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.Controls.ScenesManager
{
    public class MediaResourceCardModel(Guid id, string name, string path, MediaResourceType type, AsyncCommand onEdit, AsyncCommand onDelete)
    {
        public Guid Id { get; } = id;
        public string Name { get; } = name;
        public string Path { get; } = path;
        public MediaResourceType Type { get; } = type;

        public AsyncCommand OpenMediaResourceEdit { get; } = onEdit;
        public AsyncCommand DeleteMediaResource { get; } = onDelete;
    }
}
