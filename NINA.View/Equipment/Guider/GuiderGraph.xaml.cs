/*
 * Code-behind for a WPF user control; its constructor only loads the XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment.Guider
{

    public partial class GuiderGraph : System.Windows.Controls.UserControl
    {

        public GuiderGraph()
        {
            this.InitializeComponent();
        }
    }
}
