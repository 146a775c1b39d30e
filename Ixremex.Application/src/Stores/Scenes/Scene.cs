/*
 * One named scene that pairs a placeholder layout with a stream layout. Empty builds a new
 * instance on each access, with Guid.Empty as its Id and blank nested scenes.
 */
using System;

namespace Ixremex.Application.Stores.Scenes;

public class Scene
{
    public Guid Id { get; set; }
    public string Name { get; set; }

    public PlaceholderScene Placeholder { get; set; }
    public StreamScene Stream { get; set; }

    public bool ShowIxremexLogo { get; set; } = true;

    public static Scene Empty
    {
        get
        {
            return new Scene
            {
                Id = Guid.Empty,
                Name = "Empty",
                Placeholder = new PlaceholderScene(),
                Stream = new StreamScene()
            };
        }
    }
}
