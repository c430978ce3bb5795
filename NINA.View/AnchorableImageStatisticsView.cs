/*
 * Partial UserControl with only a constructor, which calls InitializeComponent to build the visual
 * tree defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for AnchorableImageStatisticsView.xaml
    /// </summary>
    public partial class AnchorableImageStatisticsView : UserControl {
        public AnchorableImageStatisticsView() {
            InitializeComponent();
        }
    }
}
