/*
 * Card data for one scene, fixed at construction; the edit and delete commands are stored as
 * passed in, so which scene they act on is decided by whoever builds the card.
 */
using System;
using Ixremex.UI.Wpf.Abstraction;

namespace Ixremex.UI.Wpf.Controls.ScenesManager
{
    /// <summary>
    /// BackgroundImagePath is null for a scene without a background.
    /// </summary>
    public class SceneCardModel(Guid id, string name, string backgroundImagePath, AsyncCommand onEdit, AsyncCommand onDelete)
    {
        public Guid Id { get; } = id;
        public string Name { get; } = name;
        public string BackgroundImagePath { get; } = backgroundImagePath;

        public AsyncCommand OpenSceneEdit { get; } = onEdit;
        public AsyncCommand DeleteScene { get; } = onDelete;
    }
}
