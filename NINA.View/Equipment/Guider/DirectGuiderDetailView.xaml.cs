/*
 * Code-behind for a WPF user control; the constructor does nothing but load its XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment.Guider
{

    public partial class DirectGuiderDetailView : System.Windows.Controls.UserControl
    {

        public DirectGuiderDetailView()
        {
            this.InitializeComponent();
        }
    }
}
