/*
 * Code-behind for a WPF user control; the constructor only loads its XAML layout.
 */
#nullable enable
namespace NINA.View.Equipment.Guider
{

    public partial class MetaGuideDetailView : System.Windows.Controls.UserControl
    {

        public MetaGuideDetailView()
        {
            this.InitializeComponent();
        }
    }
}
