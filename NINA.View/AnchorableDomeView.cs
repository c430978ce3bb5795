using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableDomeView.xaml
    /// </summary>
    public partial class AnchorableDomeView : UserControl {

        public AnchorableDomeView() {
            // Loads the dome layout from markup; nothing else is initialised here.
            InitializeComponent();
        }

    }
}
