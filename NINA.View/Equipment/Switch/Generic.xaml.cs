/*
 * WPF user control code-behind whose constructor just loads its XAML.
 */
#nullable enable
namespace NINA.View.Equipment.Switch
{

    public partial class Generic : System.Windows.Controls.UserControl
    {

        public Generic()
        {
            this.InitializeComponent();
        }
    }
}
