/*
 * A WPF page that exposes three brush dependency properties and passes their changes on, either
 * into a ControlColors object that serves as the page's DataContext or onto two text elements. The
 * constructor builds the visual tree, sets that object as the data context and then wires keyboard
 * handling on the colour-code box. A mouse-wheel handler steps a slider up or down by one tick,
 * clamped to the slider's range. ColorHSV is a plain holder of hue, saturation and value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using ColorControl;


namespace ColorControl
{
    /// <summary>
    /// ColorControlSlider.xaml 的交互逻辑
    /// </summary>
    public partial class ColorControlSlider : Page
    {
        #region 依赖属性

        /// <summary>
        /// 初始选择颜色
        /// </summary>
        public SolidColorBrush InitialBrush
        {
            get { return (SolidColorBrush)GetValue(InitialBrushProperty); }
            set { SetValue(InitialBrushProperty, value); }
        }
        /// <summary>
        /// 初始颜色画刷依赖项属性
        /// </summary>
        public static readonly DependencyProperty InitialBrushProperty =
        DependencyProperty.Register("InitialBrush", typeof(SolidColorBrush), typeof(ColorControlSlider), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Red), new
            PropertyChangedCallback(InitialBrushChanged)));
        /// <summary>
        /// 初始颜色画刷依赖项属性变更 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void InitialBrushChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Change callbacks are static, so the page is recovered from sender; the cast holds
            // because the property is registered on this type.
            ColorControlSlider current = (ColorControlSlider)sender;
            // A non-SolidColorBrush or null value arrives here as null. WPF does not call this
            // callback for the Red default, so ColorPanelColors gets no initial brush until one is
            // set.
            current.ColorPanelColors.InitialBrush = e.NewValue as SolidColorBrush;
        }
        /// <summary>
        /// 选择的颜色
        /// </summary>
        public SolidColorBrush SelectBrush
        {
            get { return (SolidColorBrush)GetValue(SelectBrushProperty); }
            set { SetValue(SelectBrushProperty, value); }
        }
        /// <summary>
        /// 颜色变更属性
        /// </summary>
        public static readonly DependencyProperty SelectBrushProperty =
        DependencyProperty.Register("SelectBrush", typeof(SolidColorBrush), typeof(ColorControlSlider), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Lime), new
            PropertyChangedCallback(SelectBrushChanged)));
        /// <summary>
        /// 颜色变更属性设置 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SelectBrushChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ColorControlSlider current = (ColorControlSlider)sender;
            // Writing back the same value does not re-enter this callback, because WPF raises it
            // only when the effective value changes.
            current.SelectBrush = e.NewValue as SolidColorBrush;
            // The new selection is copied into the data-context object, so anything bound to
            // SelectedBrush follows this property.
            current.ColorPanelColors.SelectedBrush = e.NewValue as SolidColorBrush;
        }

        /// <summary>
        /// 文字颜色
        /// </summary>
        public SolidColorBrush TextForeColor
        {
            get { return (SolidColorBrush)GetValue(TextForeColorProperty); }
            set { SetValue(TextForeColorProperty, value); }
        }
        /// <summary>
        /// 颜色变更属性
        /// </summary>
        public static readonly DependencyProperty TextForeColorProperty =
        DependencyProperty.Register("TextForeColor", typeof(SolidColorBrush), typeof(ColorControlSlider), new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Lime), new
            PropertyChangedCallback(TextForeColorChanged)));
        /// <summary>
        /// 颜色变更属性设置 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void TextForeColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ColorControlSlider current = (ColorControlSlider)sender;
            // The text colour goes to the page's text: the colour code and the magnifier's label.
            current.ColorCodeValue.Foreground = e.NewValue as SolidColorBrush;
            current.ShowPoint.Foreground = e.NewValue as SolidColorBrush;
        }

        #endregion 

        #region  界面数据源及数据更改通知

        /// <summary>
        /// Created by a field initializer, so it exists before the constructor body runs and before
        /// any property callback can write into it.
        /// </summary>
        ControlColors ColorPanelColors = new ControlColors();
       
        #endregion
        #region  "增加颜色设置控件" 界面设置项逻辑

        public ColorControlSlider()
        {
            // This must come first: it creates the named elements (ColorCodeValue, NewBrush) that
            // RegisterEvent and the callbacks dereference.
            InitializeComponent();
            this.DataContext = ColorPanelColors;
            RegisterEvent();
        }

        /// <summary>
        /// 事件监听注册
        /// </summary>
        private void RegisterEvent()
        {
            ColorCodeValue.KeyUp += (sender, e) =>
            {
                if (e.Key == Key.Return)
                {
                    // Enter moves keyboard focus off the text box and onto NewBrush.
                    NewBrush.Focus();
                }
                if (e.Key == Key.Escape)
                {
                    // Escape restores the text from NewBrush's current background. A
                    // SolidColorBrush prints as #AARRGGBB, so pure red shows as #FFFF0000.
                    ColorCodeValue.Text = NewBrush.Background.ToString();
                    ColorCodeValue.SelectAll();
                }
            };
        }

        /// <summary>
        /// 鼠标滚轮改变滑块值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseWhellSlider(object sender, MouseWheelEventArgs e)
        {
            // The handler expects a Slider as sender; any other sender leaves slider null.
            Slider slider = sender as Slider;
            // A positive delta steps up one TickFrequency, capped at Maximum. With Value 250,
            // TickFrequency 10 and Maximum 255, 260 would exceed the cap, so Value becomes 255.
            if(e.Delta > 0)
            {
                if(slider.Value + slider.TickFrequency > slider.Maximum)
                {
                    slider.Value = slider.Maximum;
                }
                else
                {
                    slider.Value = slider.Value + slider.TickFrequency;
                }
            }
            // A negative delta steps down, floored at Minimum. With Value 3, TickFrequency 10 and
            // Minimum 0, -7 is below the floor, so Value becomes 0. A delta of exactly zero
            // changes nothing.
            if (e.Delta < 0)
            {
                if (slider.Value - slider.TickFrequency < slider.Minimum)
                {
                    slider.Value = slider.Minimum;
                }
                else
                {
                    slider.Value = slider.Value - slider.TickFrequency;
                }
            }
        }




        #endregion
    }


    /// <summary>
    /// HSV 
    /// </summary>
    public class ColorHSV
    {
        public double H;
        /// <summary>
        /// S and V default to 1 and H to 0, so a new instance is a fully saturated, full-value
        /// colour at hue 0.
        /// </summary>
        public double S = 1;
        public double V = 1;

    }
}
