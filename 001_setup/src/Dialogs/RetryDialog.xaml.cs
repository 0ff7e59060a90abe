/*
 * Shows a modal window whose title and message text the caller sets through TipTitle and
 * TipContent; the retry button sets DialogResult to true, which also closes the window and makes
 * ShowDialog return true.
 */
using System.Windows;

namespace VelsaZo.Dialogs
{
    /// <summary>
    /// RetryDialog.xaml 的交互逻辑：操作失败时询问是否重试（重试：true，取消：false）
    /// </summary>
    public partial class RetryDialog : Window
    {
        public RetryDialog()
        {
            InitializeComponent();
        }

        public string TipTitle
        {
            get { return Title; }
            set { Title = value; }
        }

        public string TipContent
        {
            get { return txtContent.Text; }
            set { txtContent.Text = value; }
        }

        private void Retry_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
