/*
 * WPF user control backing class; all content comes from the XAML that InitializeComponent loads
 * in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableImageHistoryView.xaml
    /// </summary>
    public partial class AnchorableImageHistoryView : UserControl {
        public AnchorableImageHistoryView() {
            InitializeComponent();
        }
    }
}
