/*
 * Plain WPF user control class whose constructor calls InitializeComponent so the markup in its
 * paired XAML is built.
 */
using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableFocusTargetsView.xaml
    /// </summary>
    public partial class AnchorableFocusTargetsView : UserControl {
        public AnchorableFocusTargetsView() {
            InitializeComponent();
        }        
    }
}
