using System.Windows;

namespace Ixremex.UI.Wpf.Views;

public partial class CamerasInspection : Window { public CamerasInspection() { InitializeComponent(); } }
