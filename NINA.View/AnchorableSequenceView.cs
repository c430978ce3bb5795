using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableSequenceView.xaml
    /// </summary>
    public partial class AnchorableSequenceView : UserControl {

        public AnchorableSequenceView() {
            // Builds the sequence layout; element references stay null until this runs.
            InitializeComponent();
        }
    }
}
