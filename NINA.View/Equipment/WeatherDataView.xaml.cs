/*
 * Code-behind for a WPF user control; the constructor only loads its XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment
{

    public partial class WeatherDataView : System.Windows.Controls.UserControl
    {

        public WeatherDataView()
        {
            this.InitializeComponent();
        }
    }
}
