using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableSwitchHubView.xaml
    /// </summary>
    public partial class AnchorableSwitchHubView : UserControl {
        public AnchorableSwitchHubView() {
            // Loads the switch hub layout from markup; nothing else is initialised here.
            InitializeComponent();
        }
    }
}
