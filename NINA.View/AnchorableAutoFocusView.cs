using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableAutoFocusView.xaml
    /// </summary>
    public partial class AnchorableAutoFocusView : UserControl {
        public AnchorableAutoFocusView() {
            // Loads the autofocus panel layout from markup; no other setup happens here.
            InitializeComponent();
        }
    }
}
