/*
 * Code-behind for a WPF user control; the constructor does nothing but load its XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment
{

    public partial class TelescopeLatLongSyncView : System.Windows.Controls.UserControl
    {

        public TelescopeLatLongSyncView()
        {
            this.InitializeComponent();
        }
    }
}
