/*
 * Code-behind for a page that only loads its XAML-defined content and has no logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace tray.Pages
{
    /// <summary>
    /// Interaction logic for NoConnectionPage.xaml
    /// </summary>
    public partial class NoConnectionPage : Page
    {
        public NoConnectionPage()
        {
            InitializeComponent();
        }
    }
}
