/*
 * Code-behind for a WPF user control; the constructor does nothing but load its XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment
{

    public partial class PegasusAstroFlatMasterSetupView : System.Windows.Controls.UserControl
    {

        public PegasusAstroFlatMasterSetupView()
        {
            this.InitializeComponent();
        }
    }
}
