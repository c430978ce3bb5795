/*
 * Code-behind for a WPF user control; the constructor only loads its XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment
{

    public partial class PHD2SetupView : System.Windows.Controls.UserControl
    {

        public PHD2SetupView()
        {
            this.InitializeComponent();
        }
    }
}
