using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableGuiderView.xaml
    /// </summary>
    public partial class AnchorableGuiderView : UserControl {

        /// <summary>
        /// Initiates the guider view
        /// </summary>
        public AnchorableGuiderView() {
            // Loads the guider layout from markup; named elements are usable only after this call
            // returns.
            InitializeComponent();
        }
    }
}
