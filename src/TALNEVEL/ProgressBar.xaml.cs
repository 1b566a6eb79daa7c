using System.Windows;

namespace TALNEVEL
{
    /// <summary>
    /// Gcode 文件发送进度窗口. Function fills it while the file is sent and closes it in
    /// File_TransferEnd.
    /// </summary>
    public partial class ProgressBar : Window
    {
        public ProgressBar()
        {
            InitializeComponent();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open: M829 is sent on each reply until the printer ends the
            // transfer, and File_TransferEnd then closes it.
            LER_PC.Gcode_File_send_cancel = true;   //发送取消标志
        }
    }
}
