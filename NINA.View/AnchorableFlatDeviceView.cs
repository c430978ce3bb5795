/*
 * Partial WPF user control with no logic of its own; the constructor just loads its XAML-defined
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableFlatDeviceView.xaml
    /// </summary>
    public partial class AnchorableFlatDeviceView : UserControl {

        public AnchorableFlatDeviceView() {
            InitializeComponent();
        }       
    }
}
