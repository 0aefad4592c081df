using System.Windows;

namespace VelocityExample
{
    public partial class App : Application
    {
    }
}
