using System.Windows;
using System.Windows.Controls;

namespace Ixremex.UI.Wpf.Views;

public partial class QuestionPrompt : Window { public QuestionPrompt() { InitializeComponent(); } }
