using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableCameraView.xaml
    /// </summary>
    public partial class AnchorableCameraView : UserControl {

        /// <summary>
        /// Initiates the camera view
        /// </summary>
        public AnchorableCameraView() {
            // Loads the camera panel layout; any logic touching named elements must follow this
            // call.
            InitializeComponent();
        }
    }
}
