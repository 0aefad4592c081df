using System.Windows;
using Velocity.Themes.Futuristic;

namespace VelocityExample
{
    public partial class MainWindow : FutureWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Password_Click(object sender, RoutedEventArgs e)
        {
            Submitted.Text = "Submitted " + Password.SecurePassword.Length + " characters";
            Password.Clear();
        }
    }
}
