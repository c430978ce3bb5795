using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableCameraControlView.xaml
    /// </summary>
    public partial class AnchorableCameraControlView : UserControl {

        /// <summary>
        /// Initiates the camera control view
        /// </summary>
        public AnchorableCameraControlView() {
            // Builds the camera control layout; any element access must come after this call, not
            // before.
            InitializeComponent();
        }
    }
}
