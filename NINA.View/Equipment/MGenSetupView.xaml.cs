/*
 * Code-behind for a WPF user control; the constructor only loads its XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment
{

    public partial class MGenSetupView : System.Windows.Controls.UserControl
    {

        public MGenSetupView()
        {
            this.InitializeComponent();
        }
    }
}
