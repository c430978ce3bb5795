using System.Windows;
using System.Windows.Controls;

namespace NINA.View {
    /// <summary>
    /// Interaction logic for HistogramView.xaml
    /// </summary>
    public partial class HistogramView : UserControl {
        public HistogramView() {
            // InitializeComponent loads the layout declared in the matching XAML file; named
            // elements are null until it has run.
            InitializeComponent();
        }
    }

    public partial class ImageControlView : UserControl {
        public ImageControlView() {
            // Layout comes from the markup; any code touching its elements must follow this call.
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for ImageHistoryPlotView.xaml
    /// </summary>
    public partial class ImageHistoryPlotView : UserControl {
        public ImageHistoryPlotView() {
            // Builds the plot layout from markup; logic added here belongs after this call.
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for ImageStatisticsView.xaml
    /// </summary>
    public partial class ImageStatisticsView : UserControl {
        public ImageStatisticsView() {
            // Must run first so the statistics layout and its bindings exist.
            InitializeComponent();
        }
    }
}
