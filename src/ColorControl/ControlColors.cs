using System.ComponentModel;
using System.Windows.Media;

namespace ColorControl
{
    /// <summary>
    /// ColorControlSlider 的数据源, 页面的绑定读取这里的画刷
    /// </summary>
    public class ControlColors : INotifyPropertyChanged
    {
        #region 数据更改通知

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region 画刷

        /// <summary>
        /// The defaults match those of the page's InitialBrush and SelectBrush dependency
        /// properties, whose callbacks run only on a change.
        /// </summary>
        private SolidColorBrush initialBrush = new SolidColorBrush(Colors.Red);
        private SolidColorBrush selectedBrush = new SolidColorBrush(Colors.Lime);

        /// <summary>
        /// 初始选择颜色
        /// </summary>
        public SolidColorBrush InitialBrush
        {
            get { return initialBrush; }
            set
            {
                initialBrush = value;
                OnPropertyChanged("InitialBrush");
            }
        }

        /// <summary>
        /// 选择的颜色
        /// </summary>
        public SolidColorBrush SelectedBrush
        {
            get { return selectedBrush; }
            set
            {
                selectedBrush = value;
                OnPropertyChanged("SelectedBrush");
            }
        }

        #endregion
    }
}
