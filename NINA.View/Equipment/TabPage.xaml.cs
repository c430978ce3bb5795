/*
 * WPF user control code-behind whose constructor just loads its XAML.
 */
#nullable enable
namespace NINA.View.Equipment
{

    public partial class TabPage : System.Windows.Controls.UserControl
    {

        public TabPage()
        {
            this.InitializeComponent();
        }
    }
}
