/*
 * Immutable display model pairing a team's id and name with its logo image, set once through the
 * public constructor.
 */
using System;
using System.Windows.Media.Imaging;

namespace Ixremex.UI.Wpf.ViewModels.Shared
{
	public class TeamPreviewViewModel
	{
		public	Guid			TeamId	{	get;	}
		public	string			Name	{	get;	}
		public	BitmapImage		Logo	{	get;	}

		private TeamPreviewViewModel() { }

		public TeamPreviewViewModel(Guid teamId, string name, BitmapImage logo)
		{
			this.TeamId	= teamId;
			this.Name	= name;
			this.Logo	= logo;
		}
	}
}
