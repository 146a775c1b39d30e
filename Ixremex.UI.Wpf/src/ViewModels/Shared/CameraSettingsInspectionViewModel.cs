/*
 * Compares a camera's measured frame rate, width and height with their presets, and exposes the
 * values as unit-suffixed text plus paired Visibility properties for showing a correct or
 * incorrect marker beside each. The comparison flags are computed once in the constructor; the
 * Empty placeholder hides every marker and blanks every text.
 */
using System.Windows;

namespace Ixremex.UI.Wpf.ViewModels.Shared
{
	public class CameraSettingsInspectionViewModel
	{
		/// <summary>
		/// Set to true only by the private constructor, so only Empty() yields a placeholder.
		/// </summary>
		private bool _isEmpty;

		public	int	Fps				{	get;	set;	}
		public	bool	IsFpsCorrect	{	get;	}

		public int	FrameWidth		{	get;	}
		public bool	IsFrameWidthCorrect	{	get;	}

		public int	FrameHeight		{	get;	}
		public bool	IsFrameHeightCorrect{	get;	}

		public string NormalizedFps			=>	_isEmpty == false ? $"{Fps} FPS" : "";
		public string NormalizedFrameWidth	=>	_isEmpty == false ? $"{FrameWidth}px" : "";
		public string NormalizedFrameHeight	=>	_isEmpty == false ? $"{FrameHeight}px" : "";

		public Visibility FpsIsCorrectVisibility			=>	IsFpsCorrect && _isEmpty == false ? Visibility.Visible : Visibility.Collapsed;
		public Visibility FrameWidthIsCorrectVisibility		=>	IsFrameWidthCorrect && _isEmpty == false ? Visibility.Visible : Visibility.Collapsed;
		public Visibility FrameHeightIsCorrectVisibility	=>	IsFrameHeightCorrect && _isEmpty == false ? Visibility.Visible : Visibility.Collapsed;

		/// <summary>
		/// For a non-empty instance exactly one of each correct and incorrect pair is Visible; for
		/// the placeholder both are Collapsed.
		/// </summary>
		public Visibility FpsIsIncorrectVisibility			=>	IsFpsCorrect       == false && _isEmpty == false ? Visibility.Visible : Visibility.Collapsed;
		public Visibility FrameWidthIsIncorrectVisibility	=>	IsFrameWidthCorrect== false && _isEmpty == false ? Visibility.Visible : Visibility.Collapsed;
		public Visibility FrameHeightIsIncorrectVisibility	=>	IsFrameHeightCorrect==false && _isEmpty == false ? Visibility.Visible : Visibility.Collapsed;

		private CameraSettingsInspectionViewModel()
		{
			this._isEmpty = true;
		}

		public static CameraSettingsInspectionViewModel Empty() => new CameraSettingsInspectionViewModel();

		public CameraSettingsInspectionViewModel(int fps, int presetFps,
			int frameWidth, int presetFrameWidth,
			int frameHeight, int presetFrameHeight)
		{
			this._isEmpty = false;

			this.Fps = fps;
			this.FrameWidth = frameWidth;
			this.FrameHeight = frameHeight;

			// Exact equality decides correctness: fps 30 against preset 30 is correct, 29 against
			// 30 is not.
			this.IsFpsCorrect = fps == presetFps;
			this.IsFrameWidthCorrect = frameWidth == presetFrameWidth;
			this.IsFrameHeightCorrect = frameHeight == presetFrameHeight;
		}
	}
}
