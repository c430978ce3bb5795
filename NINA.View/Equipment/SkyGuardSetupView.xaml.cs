/*
 * Code-behind for a WPF user control; the constructor only loads its XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment
{

    public partial class SkyGuardSetupView : System.Windows.Controls.UserControl
    {

        public SkyGuardSetupView()
        {
            this.InitializeComponent();
        }
    }
}
