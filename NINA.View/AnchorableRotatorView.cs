using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableRotatorView.xaml
    /// </summary>
    public partial class AnchorableRotatorView : UserControl {

        public AnchorableRotatorView() {
            // Loads the rotator layout from markup; nothing else is initialised here.
            InitializeComponent();
        }
    }
}
