/*
 * Code-behind for a WPF user control; the constructor only loads its XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment
{

    public partial class FlatDeviceView : System.Windows.Controls.UserControl
    {

        public FlatDeviceView()
        {
            this.InitializeComponent();
        }
    }
}
