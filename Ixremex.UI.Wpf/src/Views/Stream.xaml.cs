using System.Windows;

namespace Ixremex.UI.Wpf.Views;

public partial class Stream : Window { public Stream() { InitializeComponent(); } }
