/*
 * Holds the details of a license as properties a WPF view can bind to. Each setter stores its
 * value and raises PropertyChanged with that property's name, so a bound view refreshes only the
 * field that changed. Dates are kept as plain strings, and LicenseDetailsVisibility lets the view
 * show or hide the details.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Ixremex.UI.Wpf.ViewModels.Pages;

public class LicenseInfo : INotifyPropertyChanged
{
	/// <summary>
	/// These fields back the properties below. The strings start as null until assigned, and the
	/// Visibility field starts at Visible because Visible is the enum's zero value.
	/// </summary>
	private string _licenseNumber;
	private string _issuer;
	private string _distributor;
	private string _endUser;
	private string _issueDate;
	private string _expirationDate;
	private string _country;
	private Visibility _licenseDetailsVisibility;
	private string _licenseStatus;

	/// <summary>
	/// Assigning an equal string returns before raising the event, so bindings are not refreshed
	/// for a repeated value. String == compares content, not references.
	/// </summary>
	public string LicenseNumber { get { return _licenseNumber; } set { if (value == _licenseNumber) return; _licenseNumber = value; OnPropertyChanged("LicenseNumber"); } }

	public string Issuer { get { return _issuer; } set { if (value == _issuer) return; _issuer = value; OnPropertyChanged("Issuer"); } }

	public string Distributor { get { return _distributor; } set { if (value == _distributor) return; _distributor = value; OnPropertyChanged("Distributor"); } }

	public string EndUser { get { return _endUser; } set { if (value == _endUser) return; _endUser = value; OnPropertyChanged("EndUser"); } }

	public string IssueDate { get { return _issueDate; } set { if (value == _issueDate) return; _issueDate = value; OnPropertyChanged("IssueDate"); } }

	public string ExpirationDate { get { return _expirationDate; } set { if (value == _expirationDate) return; _expirationDate = value; OnPropertyChanged("ExpirationDate"); } }

	public string Country { get { return _country; } set { if (value == _country) return; _country = value; OnPropertyChanged("Country"); } }

	public Visibility LicenseDetailsVisibility { get { return _licenseDetailsVisibility; } set { if (value == _licenseDetailsVisibility) return; _licenseDetailsVisibility = value; OnPropertyChanged("LicenseDetailsVisibility"); } }

	public string LicenseStatus { get { return _licenseStatus; } set { if (value == _licenseStatus) return; _licenseStatus = value; OnPropertyChanged("LicenseStatus"); } }

	/// <summary>
	/// Null when nothing is subscribed, which is why it is invoked with ?. below.
	/// </summary>
	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// CallerMemberName fills in the calling member's name when no argument is given. The setters
	/// above pass their names explicitly.
	/// </summary>
	protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		=> this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

	/// <summary>
	/// EqualityComparer&lt;T&gt;.Default uses IEquatable&lt;T&gt; or Equals. It returns false and
	/// raises nothing when the values are equal, and returns true after storing the value and
	/// notifying.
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
