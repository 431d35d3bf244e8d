// Stand-in for the host's UI library Toolbox: the progress bar that ImportAVCHDDll shows while it copies.
using System.Windows;
using System.Windows.Controls;

namespace Toolbox {
    /// <summary>
    /// A label, a progress bar from 0 to 1 and a Cancel button.
    /// </summary>
    public class BlockingProgressBar : UserControl {
        private TextBlock m_txtLabel = new TextBlock();
        private ProgressBar m_ProgressBar = new ProgressBar();
        private bool m_bCancelled = false;

        public BlockingProgressBar() {
            m_txtLabel.Margin = new Thickness(4);

            m_ProgressBar.Minimum = 0.0;
            m_ProgressBar.Maximum = 1.0;
            m_ProgressBar.Height = 18.0;
            m_ProgressBar.MinWidth = 300.0;
            m_ProgressBar.Margin = new Thickness(4);

            Button btnCancel = new Button();
            btnCancel.Content = "Cancel";
            btnCancel.MinWidth = 80.0;
            btnCancel.Margin = new Thickness(4);
            btnCancel.HorizontalAlignment = HorizontalAlignment.Right;
            btnCancel.Click += OnCancel;

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(10);
            panel.Children.Add(m_txtLabel);
            panel.Children.Add(m_ProgressBar);
            panel.Children.Add(btnCancel);
            Content = panel;
        }

        public bool IsCancelled {
            get { return m_bCancelled; }
        }

        public void SetProgressLabel(string sLabel) {
            m_txtLabel.Text = sLabel;
        }

        public void SetProgressBarValue(double dValue) {
            m_ProgressBar.Value = dValue;
        }

        private void OnCancel(object sender, RoutedEventArgs e) {
            m_bCancelled = true;
        }
    }
}
