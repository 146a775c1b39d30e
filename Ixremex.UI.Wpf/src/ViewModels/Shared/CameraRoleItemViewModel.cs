/*
 * Holds a camera role's id, name and preset frame rate and frame size for display, with formatted
 * text such as "30 FPS" or "1920px"; the Empty placeholder formats every preset as an empty
 * string.
 */
using System;

namespace Ixremex.UI.Wpf.ViewModels.Shared
{
	public class CameraRoleItemViewModel
	{
		private readonly bool  _isEmpty;

		public		Guid	Id		{	get;		}
		public		string	Name	{	get;		}

		public	int	PresetFps			{	get;	}
		public	int	PresetFrameWidth	{	get;	}
		public	int	PresetFrameHeight	{	get;	}

		public	string	NormalizedPresetFps			=>	_isEmpty == false ? $"{PresetFps} FPS" : "";
		public	string	NormalizedPresetFrameWidth	=>	_isEmpty == false ? $"{PresetFrameWidth}px" : "";
		public	string	NormalizedPresetFrameHeight	=>	_isEmpty == false ? $"{PresetFrameHeight}px" : "";

		/// <summary>
		/// Builds a fresh instance on each read, with an Id of Guid.Empty, a null Name and zero
		/// presets.
		/// </summary>
		public static CameraRoleItemViewModel Empty => new CameraRoleItemViewModel();
		private CameraRoleItemViewModel()
		{
			this._isEmpty = true;
		}

		public CameraRoleItemViewModel(Guid id, string name, int presetFps, int presetFrameWidth, int presetFrameHeight)
		{
			this._isEmpty = false;

			this.Id   = id;
			this.Name = name;

			this.PresetFps			= presetFps;
			this.PresetFrameWidth	= presetFrameWidth;
			this.PresetFrameHeight	= presetFrameHeight;
		}
	}
}
