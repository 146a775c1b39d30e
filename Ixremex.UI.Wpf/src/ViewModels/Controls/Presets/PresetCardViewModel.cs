/*
 * Holds the fixed values shown on one preset card and the delete and edit commands it triggers,
 * all set once by the primary constructor.
 */
namespace Ixremex.UI.Wpf.ViewModels.Controls.Presets;

using System;

using global::Ixremex.UI.Wpf.Abstraction;

public class PresetCardViewModel(Guid presetId, string name, long frameWidth, long frameHeight, ushort fps, AsyncCommand deletePreset, AsyncCommand openPresetEdit)
{
    public Guid PresetId { get; } = presetId;
    public string Name { get; } = name;
    public long FrameWidth { get; } = frameWidth;
    public long FrameHeight { get; } = frameHeight;
    public ushort Fps { get; } = fps;

    /// <summary>
    /// Builds display text from both dimensions; for example, 1920 and 1080 give "Resolution:
    /// 1920x1080".
    /// </summary>
    public string Resolution => $"Resolution: {this.FrameWidth}x{this.FrameHeight}";
    public string FpsInfo => $"FPS: {this.Fps}";

    public AsyncCommand DeletePreset { get; } = deletePreset;
    public AsyncCommand OpenPresetEdit { get; } = openPresetEdit;
}
