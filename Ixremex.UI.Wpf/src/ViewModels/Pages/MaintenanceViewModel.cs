/*
 * Shows the machine's physical drives and logical volumes as two card lists, each with a title.
 * The constructor starts both loads on the thread pool, and the two Reload commands rerun the same
 * loads. Each load first sets its title to a loading text, then fetches data from
 * IxremexDriveInfoProvider and projects it into card models. It then sets the title again with the
 * item count.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using LightInject;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Controls.Maintenance;
using Ixremex.UI.Wpf.Features.Drives;

namespace Ixremex.UI.Wpf.ViewModels.Pages;

public class MaintenanceViewModel : INotifyPropertyChanged
{
	private string _physicalDrivesTitle;
	private string _logicalVolumesTitle;
	private IEnumerable<PhysicalDriveCardModel> _physicalDrives;
	private IEnumerable<LogicalVolumeCardModel> _logicalVolumes;

	public ICommand ReloadPhysicalDrives { get; }
	public ICommand ReloadLogicalVolumes { get; }

	public string PhysicalDrivesTitle { get => _physicalDrivesTitle; set { if (value == _physicalDrivesTitle) return; _physicalDrivesTitle= value; OnPropertyChanged(nameof(PhysicalDrivesTitle)); } }
	public string LogicalVolumesTitle { get => _logicalVolumesTitle; set { if (value == _logicalVolumesTitle) return; _logicalVolumesTitle = value; OnPropertyChanged(nameof(LogicalVolumesTitle)); } }

	/// <summary>
	/// Unlike the titles, these setters have no equality check, so every assignment raises
	/// PropertyChanged, even with the same sequence.
	/// </summary>
	public IEnumerable<PhysicalDriveCardModel> PhysicalDrives { get => _physicalDrives; set { _physicalDrives = value; OnPropertyChanged(nameof(PhysicalDrives)); } }
	public IEnumerable<LogicalVolumeCardModel> LogicalVolumes { get => _logicalVolumes; set { _logicalVolumes = value; OnPropertyChanged(nameof(LogicalVolumes)); } }

	public MaintenanceViewModel(IServiceContainer services)
	{
		// The command ignores its parameter and starts the load with Task.Run. Execute returns
		// without waiting, so repeated clicks can start overlapping loads.
		ReloadPhysicalDrives = new RelayCommand(_ => Task.Run(this.LoadPhysicalDrives));
		ReloadLogicalVolumes = new RelayCommand(_ => Task.Run(this.LoadLogicalDrives));

		// Both loads run concurrently and do not depend on each other. The constructor returns
		// before either finishes, so titles and lists are null until the loads set them.
		Task.Run(this.LoadPhysicalDrives);
		Task.Run(this.LoadLogicalDrives);
	}

	private void LoadPhysicalDrives()
	{
		// The title changes twice during a load: first the loading text, then the count, for
		// example "Physical drives (3)" when three drives are returned.
		PhysicalDrivesTitle = "Physical drives (loading...)";
		// Select is deferred, so the card models are built only when the sequence is enumerated,
		// for example by Count() below.
		PhysicalDrives = IxremexDriveInfoProvider.GetPhysicalDrivesInfo()
			.Select(d => new PhysicalDriveCardModel(d.Model, d.DriveType, d.SerialNumber, d.TemperatureCelsius, d.WarningCompTempThreshold, d.CriticalCompTempThreshold, d.SmartOverallHealthTestResult, d.PercentageUsed, d.Sensor1Temperature, d.Sensor2Temperature));
		PhysicalDrivesTitle = $"Physical drives ({PhysicalDrives.Count()})";
	}

	private void LoadLogicalDrives()
	{
		LogicalVolumesTitle = "Logical volumes (loading...)";
		// Works like the physical-drive load. Each volume's letter, label and space figures in GB
		// are passed to a card model.
		LogicalVolumes = IxremexDriveInfoProvider.GetLogicalVolumesInfo()
			.Select(v => new LogicalVolumeCardModel(v.Letter, v.VolumeLabel, v.TotalSpaceGB, v.UsedSpaceGB, v.FreeSpaceGB));
		LogicalVolumesTitle = $"Logical volumes ({LogicalVolumes.Count()})";
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		=> this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

	/// <summary>
	/// Returns false and raises nothing when the values are equal. Otherwise it stores the value,
	/// notifies and returns true.
	/// </summary>
	protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
	{
		if (EqualityComparer<T>.Default.Equals(field, value))
			return false;
		field = value;
		this.OnPropertyChanged(propertyName);
		return true;
	}
}
