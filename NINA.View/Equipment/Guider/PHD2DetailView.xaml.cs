/*
 * Code-behind for a WPF user control; its constructor only loads the XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment.Guider
{

    public partial class PHD2DetailView : System.Windows.Controls.UserControl
    {

        public PHD2DetailView()
        {
            this.InitializeComponent();
        }
    }
}
