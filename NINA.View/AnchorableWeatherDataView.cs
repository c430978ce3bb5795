/*
 * WPF UserControl partial class whose constructor calls InitializeComponent to create the elements
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableWeatherDataView.xaml
    /// </summary>
    public partial class AnchorableWeatherDataView : UserControl {
        public AnchorableWeatherDataView() {
            InitializeComponent();
        }
    }
}
