using System.Windows;

namespace PririVio
{
    /// <summary>
    /// Startup comes from StartupUri in App.xaml; this class adds no behaviour.
    /// </summary>
    public partial class App : Application
    {
    }
}
