using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableFocuserView.xaml
    /// </summary>
    public partial class AnchorableFocuserView : UserControl {
        public AnchorableFocuserView() {
            // Loads the focuser layout from markup; nothing else is prepared here.
            InitializeComponent();
        }
    }
}
