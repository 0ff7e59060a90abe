using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace SetupWizard
{
    public partial class NavigationWindow : System.Windows.Navigation.NavigationWindow
    {
    }
}
