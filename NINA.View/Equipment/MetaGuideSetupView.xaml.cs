/*
 * Code-behind for a WPF user control; its constructor only loads the XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment
{

    public partial class MetaGuideSetupView : System.Windows.Controls.UserControl
    {

        public MetaGuideSetupView()
        {
            this.InitializeComponent();
        }
    }
}
