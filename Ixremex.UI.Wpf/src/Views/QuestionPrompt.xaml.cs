using System.Windows;

namespace Ixremex.UI.Wpf.Views;

public partial class QuestionPrompt : Window { public QuestionPrompt() { InitializeComponent(); } }
