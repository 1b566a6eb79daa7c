/*
 * Code-behind for the main window of a desktop tool that drives a 3D printer by sending it text
 * commands. Most handlers turn one UI action into a command string and pass it to
 * Function.Push_Command_Send_Buffer. Connecting, port search and the emergency stop use other
 * Function members, and the state shared with the rest of the program lives in the static LER_PC
 * and LER_Printer objects. Sliders share one pattern: ValueChanged mirrors the value into a field
 * or into printer state, the left-button-down preview records the held slider in
 * LER_PC.Move_Slider, and the left-button-up preview sends the command and resets that code to 0.
 * Each ValueChanged, Checked and Unchecked handler here returns while IsLoaded is false, so values
 * applied during XAML loading neither change state nor send anything.
 */
using ColorControl;
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TALNEVEL
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static reference to the window. It is assigned in the constructor, so it is null until a
        /// MainWindow has been built, and a later instance would replace it.
        /// </summary>
        public static MainWindow MW;
        /// <summary>
        /// Null until Send_File_Button_Click queues an M828 announcement. That method then stores a
        /// new ProgressBar here, replacing any earlier one.
        /// </summary>
        public ProgressBar ProgressBar_Window = null;
        /// <summary>
        /// Tab index recorded by the previous MainTabControl_SelectionChanged call. It starts at 0,
        /// so the first entry into tab 2 counts as a change.
        /// </summary>
        private int prev_tabindex = 0;
        // 色相，默认H为0（红色），小于0为（白色）
        ///		值域：-1~1279
        ///			-1   - 白色
        ///			0    - 红色
        ///			255  - 黄色
        ///			511  - 绿色
        ///			767  - 青色
        ///			1023 - 蓝色
        ///			1279 - 紫色
        ColorHSV hsvColor = new ColorHSV
            {
                H = 0,
                S = 1,  // 饱和度，默认S:100%
                V = 1   // 明度，默认V:100%
            };
        public MainWindow()
        {
            InitializeComponent();
            // Assigned only after InitializeComponent, so handlers that run while the XAML is
            // being built still see MW unset.
            MW = this;
        }

        private void Main_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The Wi-Fi radio is checked in XAML before the window is loaded, when its handler
            // returns at once; it is applied here, which also fills the PC address for the search.
            WiFiLink_RadioButton_Checked(WiFiLink_RadioButton, null);
            // This starts the port search unconditionally. If the radio handler above found
            // PCIP_GroupBox collapsed, it has already started a search thread, and this call
            // starts another.
            Search_3Dprinter_Port();
            // WebBrowser.Navigate loads the page asynchronously, so the window finishes loading
            // without waiting for it.
            webtest.Navigate("https://www.printer-vendor.example");
        }

        private void Receive_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both checks compare bool? values. An indeterminate AutoScroll box does not count as
            // checked, and an indeterminate Pause box does not count as unchecked, so either state
            // leaves the view where it is.
            if (AutoScroll_CheckBox.IsChecked == true && Pause_AutoLog_CheckBox.IsChecked == false)
            {
                Receive_TextBox.SelectionStart = Receive_TextBox.Text.Length;
                Receive_TextBox.ScrollToEnd();
            }
        }
    }

    #region Communication
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The caption chooses the action, so it stands for the connection state as far as this
        /// handler knows. This method doesn't change the caption, and any other caption does
        /// nothing.
        /// </summary>
        private void ConnectOrDisconnect_Printer_Button_Click(object sender, RoutedEventArgs e)
        {
            string str = (string)((Button)sender).Content;

            if (str == "Disconnect")
            {
                Function.Reset_Connect();
            }
            else if (str == "Connect")
            {
                // The border turns blue as soon as an attempt starts, before its outcome is known.
                Link_GroupBox.BorderBrush = new SolidColorBrush(Colors.Blue);
                // Connect_3Dprinter runs as a thread-pool task that is started and not awaited, so
                // the click returns at once while the connection is attempted.
                Task ts = new Task(() => Function.Connect_3Dprinter());
                ts.Start();
            }

        }
      
        private void Send_Button_Click(object sender, RoutedEventArgs e)
        {
            // Manual sends are dropped without a message while a G-code file is being sent.
            if (LER_PC.isSendingGcodeFile)
                return;
            string send_str = Send_Window.Text;
            // Only an exactly empty string is refused. Whitespace-only text is queued as it is.
            if (send_str == "")
                MessageBox.Show("Sending content cannot be empty!!", "Attention", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                // The text is queued exactly as typed. No angle brackets or line ending are added
                // here.
                Function.Push_Command_Send_Buffer(send_str);
            }
        }

        private void Clear_Button_Click(object sender, RoutedEventArgs e)
        {
            LER_PC.send_count = 0;
            LER_PC.receive_count = 0;
            Receive_Count_Window.Text = "0";
            Send_Count_Window.Text = "0";
            Receive_TextBox.Clear();
            // After the view is cleared it is refilled from LER_PC.receive_buffer, so only this
            // box and the counters are reset. The buffer itself is not emptied here.
            Receive_TextBox.Text = LER_PC.receive_buffer;
        }

        private void Add_Gcode_File_Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Please select the Gcode file to send.";
            // Two filter entries. FilterIndex 1 starts the dialog on the G-code entry, which
            // matches .gcode, .gco and .g.
            ofd.Filter = "gcode files(*.gcode *.gco *.g)|*.gcode;*.gco;*.g|Talnevel config files(*.lgcfg)|*.lgcfg;*.config)";
            ofd.FilterIndex = 1;
            ofd.Multiselect = false;
            ofd.RestoreDirectory = true;
            
            // ShowDialog returns bool?. The cast takes true as a chosen file; Cancel or closing
            // the dialog gives false.
            if ((bool)ofd.ShowDialog())
            {
                LER_PC.Gcode_File_Path = ofd.FileName;
                LER_PC.Gcode_File_Name = ofd.SafeFileName;
                FileInfo fi = new FileInfo(LER_PC.Gcode_File_Path);
                // Integer division truncates the byte length to whole kilobytes. For example, 1500
                // bytes gives 1, shown as "1.0KB", and anything under 1024 bytes shows "0.0KB".
                LER_PC.Gcode_File_Size = fi.Length / 1024;
                Gcode_File_Path_Window.Text = LER_PC.Gcode_File_Path;
                Gcode_File_Size_Window.Text = LER_PC.Gcode_File_Size.ToString("0.0")+ "KB";
            }
            else
            {
                // Cancelling clears the path and the file info, so a later Send_File_Button_Click
                // reports that no file is selected.
                Gcode_File_Path_Window.Text = "";
                Gcode_File_Size_Window.Text = "";
                LER_PC.Gcode_File_Path = "";
                LER_PC.Gcode_File_Info = null;
            }
        }

        /// <summary>
        /// Queues an M828 line naming the selected file's byte size and target storage. The file
        /// contents are not sent by this method.
        /// </summary>
        private void Send_File_Button_Click(object sender, RoutedEventArgs e)
        {
            // While disconnected the click does nothing, and no message is shown.
            if (LER_Printer.connect_status == false)return;
            
            if (LER_PC.Gcode_File_Path == "")
            {
                System.Windows.MessageBox.Show("Please select the file you want to send first.", "error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Cleared first, so a failure below leaves no FileInfo from an earlier attempt.
            LER_PC.Gcode_File_Info = null;

            try
            {
                // FileInfo's constructor throws for a null or malformed path. That case ends in
                // the catch with the same "select a file" message.
                LER_PC.Gcode_File_Info = new System.IO.FileInfo(LER_PC.Gcode_File_Path);
            }
            catch
            {
                System.Windows.MessageBox.Show("Please select the file you want to send first.", "error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            
            // A well-formed path to a file that no longer exists passes the constructor but fails
            // Exists. The method then ends without a message.
            if (LER_PC.Gcode_File_Info != null && LER_PC.Gcode_File_Info.Exists)
            {
                try
                {
                    // An exception from reading the version info or the file name is shown in a
                    // message box and stops the method before anything is queued.
                    System.Diagnostics.FileVersionInfo fileinfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(LER_PC.Gcode_File_Path);
                    LER_PC.Gcode_File_Name = System.IO.Path.GetFileName(LER_PC.Gcode_File_Path);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // Here the size is the full byte count, replacing the kilobyte figure stored by
                // Add_Gcode_File_Button_Click. The byte count is what follows P in the command.
                LER_PC.Gcode_File_Size = LER_PC.Gcode_File_Info.Length;
                
                string send_str = "";
                // The SD box is tested first, so it wins if both report checked. For example, a
                // 2048-byte a.gcode sent to SD gives "<M828 P2048 S:a.gcode>", while the USB
                // branch writes U: instead.
                if (SD_Check_Button.IsChecked == true)
                {
                    send_str = "<M828 P" + LER_PC.Gcode_File_Size.ToString() + " S:" + LER_PC.Gcode_File_Name + ">";
                }
                else if (USB_Disk_Check_Button.IsChecked == true)
                {
                    send_str = "<M828 P" + LER_PC.Gcode_File_Size.ToString() + " U:" + LER_PC.Gcode_File_Name + ">";
                }
                else
                {
                    System.Windows.MessageBox.Show("Please select a storage device first!", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                Function.Push_Command_Send_Buffer(send_str);

                // Created after the command is queued and kept in ProgressBar_Window. This method
                // neither shows it nor sets its value.
                ProgressBar_Window = new ProgressBar();
            }
        }
    }
    #endregion
    
    #region Files

    public partial class MainWindow : Window
    {

        /// <summary>
        /// Needs a selection. After a Yes in the confirmation, it queues M32 with the entry's S:
        /// name; for a.gcode the command is "&lt;M32 S:a.gcode&gt;".
        /// </summary>
        private void SD_Directory_Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SD_Directory_Window.SelectedIndex >= 0)
            {
                // The leading space lets one string serve both the prompt ("start print
                // S:a.gcode") and the M32 command built around it.
                string PrintFileName = " S:" + SD_Directory_Window.SelectedItem.ToString();
                
                if (MessageBox.Show("start print" + PrintFileName, "print", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    PrintFileName = "<M32" + PrintFileName + ">";
                    Function.Push_Command_Send_Buffer(PrintFileName);
                }
            }
        }

        /// <summary>
        /// Same as the SD handler with the U: prefix, for example "&lt;M32 U:a.gcode&gt;".
        /// </summary>
        private void USB_Disk_Directory_Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (USB_Disk_Directory_Window.SelectedIndex >= 0)
            {
                string PrintFileName = " U:" + USB_Disk_Directory_Window.SelectedItem.ToString();
                
                if (MessageBox.Show("start print" + PrintFileName, "print", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    PrintFileName = "<M32" + PrintFileName + ">";
                    Function.Push_Command_Send_Buffer(PrintFileName);
                }

            }
        }

        /// <summary>
        /// Reads SelectedItem without a check. SD_Directory_Window_MouseRightButtonUp enables Run
        /// only while an item is selected.
        /// </summary>
        private void SD_RB_Run(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M32 S:" + SD_Directory_Window.SelectedItem.ToString() + ">");
        }

        /// <summary>
        /// Queues the SD listing request and empties the list at once. Nothing in this method adds
        /// entries back.
        /// </summary>
        private void SD_RB_Refresh(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M20 S:>");
            SD_Directory_Window.Items.Clear();
        }

        /// <summary>
        /// Queues M30 for the selected entry, then the listing command "M20 S:", and empties the
        /// list. The delete reaches the queue before the listing; like Run, this relies on the menu
        /// being enabled only with a selection.
        /// </summary>
        private void SD_RB_Delete(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M30 S:" + SD_Directory_Window.SelectedItem.ToString() + ">");
            Function.Push_Command_Send_Buffer("M20 S:");
            SD_Directory_Window.Items.Clear();
        }
      
        /// <summary>
        /// A new menu is built on every right-button release. Run and Delete start disabled and are
        /// enabled only when the list has a selection, so SD_RB_Run and SD_RB_Delete never get a
        /// click while SelectedItem is null.
        /// </summary>
        private void SD_Directory_Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContextMenu cm = new ContextMenu();

            MenuItem itemRefresh = new MenuItem();
            itemRefresh.Header = "Refresh";
            itemRefresh.Click += SD_RB_Refresh;
            cm.Items.Add(itemRefresh);

            MenuItem itemRun = new MenuItem();
            itemRun.Header = "Run";
            itemRun.Click += SD_RB_Run;
            itemRun.IsEnabled = false;
            cm.Items.Add(itemRun);

            MenuItem itemDel = new MenuItem();
            itemDel.Header="Delete";
            itemDel.Click += SD_RB_Delete;
            itemDel.IsEnabled = false;
            cm.Items.Add(itemDel);
            
            if (SD_Directory_Window.SelectedIndex >= 0)
            {
                itemRun.IsEnabled = true;
                itemDel.IsEnabled = true;
            }
            // Opening the menu through IsOpen, without assigning it to the list's ContextMenu
            // property, shows it at the mouse pointer, which is ContextMenu's default placement.
            cm.IsOpen = true;
            


        }

        /// <summary>
        /// Same as SD_RB_Run, using the USB list and the U: prefix.
        /// </summary>
        private void USB_Disk_RB_Run(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M32 U:" + USB_Disk_Directory_Window.SelectedItem.ToString() + ">");

        }

        /// <summary>
        /// Queues the USB listing request and empties the USB list; nothing is added back here.
        /// </summary>
        private void USB_Disk_RB_Refresh(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M20 U:>");
            
            USB_Disk_Directory_Window.Items.Clear();
        }

        /// <summary>
        /// Queues M30 for the selected USB entry, then the listing command "M20 U:", and empties
        /// the list.
        /// </summary>
        private void USB_Disk_RB_Delete(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M30 U:" + USB_Disk_Directory_Window.SelectedItem.ToString() + ">");
            Function.Push_Command_Send_Buffer("M20 U:");
            USB_Disk_Directory_Window.Items.Clear();
        }
      
        /// <summary>
        /// Same menu as the SD one, wired to the USB handlers and enabled by a selection in the USB
        /// list.
        /// </summary>
        private void USB_Disk_Directory_Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContextMenu cm = new ContextMenu();

            MenuItem itemRefresh = new MenuItem();
            itemRefresh.Header = "Refresh";
            itemRefresh.Click += USB_Disk_RB_Refresh;
            cm.Items.Add(itemRefresh);

            MenuItem itemRun = new MenuItem();
            itemRun.Header = "Run";
            itemRun.Click += USB_Disk_RB_Run;
            itemRun.IsEnabled = false;
            cm.Items.Add(itemRun);

            MenuItem itemDel = new MenuItem();
            itemDel.Header = "Delete";
            itemDel.Click += USB_Disk_RB_Delete;
            itemDel.IsEnabled = false;
            cm.Items.Add(itemDel);

            if (USB_Disk_Directory_Window.SelectedIndex >= 0)
            {
                itemRun.IsEnabled = true;
                itemDel.IsEnabled = true;
            }
            cm.IsOpen = true;
        }

        /// <summary>
        /// Entering tab 2 from another tab while no print is running queues the SD listing, then
        /// the USB listing, and clears both lists and frame borders. Staying on tab 2 repeats
        /// nothing, for example when a SelectionChanged from a list inside the tab bubbles up,
        /// because prev_tabindex already equals 2.
        /// </summary>
        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MainTabControl.SelectedIndex == 2 && prev_tabindex != 2 && LER_Printer.IsPrinting == false)
            {
                Function.Push_Command_Send_Buffer("<M20 S:>");
                SD_Directory_Window.Items.Clear();
                USB_Disk_Directory_Window.Items.Clear();
                USB_Disk_Frame.BorderBrush = new SolidColorBrush(Colors.LightGray);
                Function.Push_Command_Send_Buffer("<M20 U:>");
                USB_Disk_Directory_Window.Items.Clear();
                SD_Directory_Window.Items.Clear();
                SD_Card_Frame.BorderBrush = new SolidColorBrush(Colors.LightGray);
            }
            // Recorded on every call, including when the requests above were skipped during a
            // print. If a print ends while tab 2 is shown, the listings are only requested after
            // leaving the tab and entering it again.
            prev_tabindex = MainTabControl.SelectedIndex;
        }

        /// <summary>
        /// Choosing SD as the target requests its listing, clears both lists and greys the USB
        /// frame border. The SD frame border is not changed here.
        /// </summary>
        private void SD_Check_Button_Click(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M20 S:>");
            SD_Directory_Window.Items.Clear();
            USB_Disk_Directory_Window.Items.Clear();
            USB_Disk_Frame.BorderBrush = new SolidColorBrush(Colors.LightGray);
        }

        /// <summary>
        /// Mirror of SD_Check_Button_Click: requests the USB listing, clears both lists and greys
        /// the SD frame border.
        /// </summary>
        private void USB_Disk_Check_Button_Click(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M20 U:>");
            USB_Disk_Directory_Window.Items.Clear();
            SD_Directory_Window.Items.Clear();
            SD_Card_Frame.BorderBrush = new SolidColorBrush(Colors.LightGray);
        }
    }
    #endregion

    #region Control

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Hovering a movement button only updates the preview labels: the axis label shows the
        /// direction and the unit label the distance. Nothing is sent until the matching Click
        /// handler runs.
        /// </summary>
        private void X_Move_100_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "X+";
            XY_Move_Unit_Window.Text = "100mm";
        }

        private void X_Move_10_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "X+";
            XY_Move_Unit_Window.Text = "10mm";
        }

        private void X_Move_1_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "X+";
            XY_Move_Unit_Window.Text = "1mm";
        }

        private void X_Move_0_1_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "X+";
            XY_Move_Unit_Window.Text = "0.1mm";
        }
    
        private void Y_Move_100_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "Y+";
            XY_Move_Unit_Window.Text = "100mm";
        }

        private void Y_Move_10_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "Y+";
            XY_Move_Unit_Window.Text = "10mm";
        }

        private void Y_Move_1_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "Y+";
            XY_Move_Unit_Window.Text = "1mm";
        }

        private void Y_Move_0_1_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "Y+";
            XY_Move_Unit_Window.Text = "0.1mm";

        }

        /// <summary>
        /// The B handlers label the negative direction, with the same distances of 100, 10, 1 and
        /// 0.1 mm.
        /// </summary>
        private void X_Move_100_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "X-";
            XY_Move_Unit_Window.Text = "100mm";
        }

        private void X_Move_10_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "X-";
            XY_Move_Unit_Window.Text = "10mm";
        }

        private void X_Move_1_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {  
            XY_Move_Axis_Window.Text = "X-";
            XY_Move_Unit_Window.Text = "1mm";
        }

        private void X_Move_0_1_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "X-";
            XY_Move_Unit_Window.Text = "0.1mm";
        }

        private void Y_Move_100_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "Y-";
            XY_Move_Unit_Window.Text = "100mm";
        }

        private void Y_Move_10_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "Y-";
            XY_Move_Unit_Window.Text = "10mm";
        }

        private void Y_Move_1_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "Y-";
            XY_Move_Unit_Window.Text = "1mm";
        }

        private void Y_Move_0_1_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            XY_Move_Axis_Window.Text = "Y-";
            XY_Move_Unit_Window.Text = "0.1mm";
        }

        /// <summary>
        /// Z and E labels share one TextBlock in two styles: Z uses a 24-point font at top margin
        /// 98, E uses 12 points at margin 110. Every handler therefore sets margin and size as well
        /// as text, because the previous hover may have left the other style.
        /// </summary>
        private void Z_Move_100_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 98, 0, 0);            
            ZE_Move_Axis_Window.FontSize = 24;
            ZE_Move_Axis_Window.Text = "Z+";
            ZE_Move_Unit_Window.Text = "100mm";
        }

        private void Z_Move_10_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 98, 0, 0);
            ZE_Move_Axis_Window.FontSize = 24;
            ZE_Move_Axis_Window.Text = "Z+";
            ZE_Move_Unit_Window.Text = "10mm";
        }

        private void Z_Move_1_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 98, 0, 0);
            ZE_Move_Axis_Window.FontSize = 24;
            ZE_Move_Axis_Window.Text = "Z+";
            ZE_Move_Unit_Window.Text = "1mm";
        }

        private void Z_Move_0_1_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 98, 0, 0);
            ZE_Move_Axis_Window.FontSize = 24;
            ZE_Move_Axis_Window.Text = "Z+";
            ZE_Move_Unit_Window.Text = "0.1mm";
        }

        /// <summary>
        /// The positive E direction is labelled "Extrusion"; the negative one, in the E B handlers,
        /// is labelled "Retract".
        /// </summary>
        private void E_Move_100_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 110, 0, 0);
            ZE_Move_Axis_Window.FontSize = 12;
            ZE_Move_Axis_Window.Text = "Extrusion";
            ZE_Move_Unit_Window.Text = "100mm";
        }

        private void E_Move_10_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 110, 0, 0);
            ZE_Move_Axis_Window.FontSize = 12;
            ZE_Move_Axis_Window.Text = "Extrusion";
            ZE_Move_Unit_Window.Text = "10mm";
        }

        private void E_Move_1_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 110, 0, 0);
            ZE_Move_Axis_Window.FontSize = 12;
            ZE_Move_Axis_Window.Text = "Extrusion";
            ZE_Move_Unit_Window.Text = "1mm";
        }

        private void E_Move_0_1_A_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 110, 0, 0);
            ZE_Move_Axis_Window.FontSize = 12;
            ZE_Move_Axis_Window.Text = "Extrusion";
            ZE_Move_Unit_Window.Text = "0.1mm";
        }

        private void Z_Move_100_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 98, 0, 0);
            ZE_Move_Axis_Window.FontSize = 24;
            ZE_Move_Axis_Window.Text = "Z-";
            ZE_Move_Unit_Window.Text = "100mm";
        }

        private void Z_Move_10_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 98, 0, 0);
            ZE_Move_Axis_Window.FontSize = 24;
            ZE_Move_Axis_Window.Text = "Z-";
            ZE_Move_Unit_Window.Text = "10mm";
        }

        private void Z_Move_1_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 98, 0, 0);
            ZE_Move_Axis_Window.FontSize = 24;
            ZE_Move_Axis_Window.Text = "Z-";
            ZE_Move_Unit_Window.Text = "1mm";
        }

        private void Z_Move_0_1_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 98, 0, 0);
            ZE_Move_Axis_Window.FontSize = 24;
            ZE_Move_Axis_Window.Text = "Z-";
            ZE_Move_Unit_Window.Text = "0.1mm";
        }

        private void E_Move_100_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 110, 0, 0);
            ZE_Move_Axis_Window.FontSize = 12;
            ZE_Move_Axis_Window.Text = "Retract";
            ZE_Move_Unit_Window.Text = "100mm";
        }

        private void E_Move_10_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 110, 0, 0);
            ZE_Move_Axis_Window.FontSize = 12;
            ZE_Move_Axis_Window.Text = "Retract";
            ZE_Move_Unit_Window.Text = "10mm";
        }

        private void E_Move_1_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 110, 0, 0);
            ZE_Move_Axis_Window.FontSize = 12;
            ZE_Move_Axis_Window.Text = "Retract";
            ZE_Move_Unit_Window.Text = "1mm";
        }

        private void E_Move_0_1_B_Button_MouseEnter(object sender, MouseEventArgs e)
        {
            ZE_Move_Axis_Window.Margin = new Thickness(0, 110, 0, 0);
            ZE_Move_Axis_Window.FontSize = 12;
            ZE_Move_Axis_Window.Text = "Retract";
            ZE_Move_Unit_Window.Text = "0.1mm";
        }

        /// <summary>
        /// Filters each typed chunk before it reaches the field. The regex admits digits with at
        /// most one dot, a dot is refused if the field already holds one, and all input is refused
        /// once the field's number is 500 or more. The limit tests the text already present, not
        /// the result: with "50" in the field a further "0" is accepted and gives 500, and after
        /// that every key is refused.
        /// </summary>
        private void XY_Move_Speed_Window_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch(e.Text);
            
            if (e.Text.IndexOf('.') >= 0 && XY_Move_Speed_Window.Text.IndexOf('.') >= 0)
            {
                e.Handled = true;
            }
            if (XY_Move_Speed_Window.Text != "" && XY_Move_Speed_Window.Text != ".")
            {
                double N = Convert.ToDouble(XY_Move_Speed_Window.Text);
                if (N >= 500 || N < 0)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// An empty field or a lone dot is skipped, since it cannot be converted to a number.
        /// </summary>
        private void XY_Move_Speed_Window_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (XY_Move_Speed_Window.Text == "" || XY_Move_Speed_Window.Text == ".")return;
            // When the value differs, setting the slider raises XY_Move_Speed_Slider_ValueChanged,
            // which writes e.NewValue back into this field. WPF coerces Value into the slider's
            // Minimum–Maximum range, so a typed number outside that range is replaced by the
            // clamped one. "7." converts to 7, which leaves an unchanged slider alone and keeps
            // the dot.
            XY_Move_Speed_Slider.Value=Convert.ToDouble(XY_Move_Speed_Window.Text);
        }

        /// <summary>
        /// Writes the number with the default ToString, so any fraction the slider holds appears in
        /// the field. The field's TextChanged then sets the same value back, which raises no
        /// further ValueChanged.
        /// </summary>
        private void XY_Move_Speed_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)return;

            XY_Move_Speed_Window.Text = e.NewValue.ToString();
        }

        /// <summary>
        /// Same round trip as the XY pair, for the Z/E speed field and slider.
        /// </summary>
        private void ZE_Move_Speed_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false) return;
            ZE_Move_Speed_Window.Text = e.NewValue.ToString();
        }

        private void ZE_Move_Speed_Window_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ZE_Move_Speed_Window.Text == "" || ZE_Move_Speed_Window.Text == ".") return;
            ZE_Move_Speed_Slider.Value = Convert.ToDouble(ZE_Move_Speed_Window.Text);
        }

        /// <summary>
        /// Same filter as the XY speed field, with a limit of 100 instead of 500.
        /// </summary>
        private void ZE_Move_Speed_Window_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            e.Handled = !regex.IsMatch(e.Text);
            if (e.Text.IndexOf('.') >= 0 && ZE_Move_Speed_Window.Text.IndexOf('.') >= 0)
            {
                e.Handled = true;
            }
            if (ZE_Move_Speed_Window.Text != "" && ZE_Move_Speed_Window.Text != ".")
            {
                double N = Convert.ToDouble(ZE_Move_Speed_Window.Text);
                if (N >= 100 || N < 0)
                {
                    e.Handled = true;
                }
            }
        }



        private void Y_Move_100_A_Button1_Click(object sender, RoutedEventArgs e)
        {
            // The field holds mm/s and F takes mm/min, so it is multiplied by 60; 100 mm/s sends
            // "G0 R Y100 F6000". The speed is read from the slider, which the field keeps in step:
            // a decimal speed is rounded to a whole F, and an empty or lone-dot field sends the
            // last speed.
            Function.Push_Command_Send_Buffer("G0 R Y" + 100 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        private void Y_Move_10_A_Button1_Click(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("G0 R Y" + 10 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));

        }

        private void Y_Move_1_A_Button1_Click(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("G0 R Y" + 1 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));    
        }

        /// <summary>
        /// The 0.1 mm steps are written into the literal ("Y0.1"). Whole steps concatenate an int,
        /// so "G0 R Y" + 10 gives "G0 R Y10".
        /// </summary>
        private void Y_Move_0_1_A_Button1_Click(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("G0 R Y0.1" + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));

        }

        /// <summary>
        /// X and Y moves both take their feed rate from XY_Move_Speed_Slider. At 20 mm/s this
        /// queues "G0 R X100 F1200".
        /// </summary>
        private void X_Move_100_A_Button_Click(object sender, RoutedEventArgs e)
        {
            
              Function.Push_Command_Send_Buffer("G0 R X" + 100 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        
        }

        private void X_Move_10_A_Button_Click(object sender, RoutedEventArgs e)
        {
          Function.Push_Command_Send_Buffer("G0 R X" + 10 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        private void X_Move_1_A_Button_Click(object sender, RoutedEventArgs e)
        {
         Function.Push_Command_Send_Buffer("G0 R X" + 1 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        private void X_Move_0_1_A_Button_Click(object sender, RoutedEventArgs e)
        {
        Function.Push_Command_Send_Buffer("G0 R X0.1" + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        /// <summary>
        /// A negative int concatenates with its sign. With a speed of 50 this queues "G0 R Y-100
        /// F3000".
        /// </summary>
        private void Y_Move_100_B_Button_Click(object sender, RoutedEventArgs e)
        {
        Function.Push_Command_Send_Buffer("G0 R Y" + -100 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        private void Y_Move_10_B_Button_Click(object sender, RoutedEventArgs e)
        {
          Function.Push_Command_Send_Buffer("G0 R Y" + -10 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        private void Y_Move_1_B_Button_Click(object sender, RoutedEventArgs e)
        {
         Function.Push_Command_Send_Buffer("G0 R Y" +-1 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        private void Y_Move_0_1_B_Button_Click(object sender, RoutedEventArgs e)
        {
        Function.Push_Command_Send_Buffer("G0 R Y-0.1" + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }
         
        private void X_Move_100_B_Button_Click(object sender, RoutedEventArgs e)
        {
        Function.Push_Command_Send_Buffer("G0 R X" + -100 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        private void X_Move_10_B_Button_Click(object sender, RoutedEventArgs e)
        {

          Function.Push_Command_Send_Buffer("G0 R X" + -10 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        private void X_Move_1_B_Button_Click(object sender, RoutedEventArgs e)
        {
         Function.Push_Command_Send_Buffer("G0 R X" + -1 + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        private void X_Move_0_1_B_Button_Click(object sender, RoutedEventArgs e)
        {
        Function.Push_Command_Send_Buffer("G0 R X-0.1" + " F" + Convert.ToInt32(60 * XY_Move_Speed_Slider.Value));
        }

        /// <summary>
        /// Z moves take their feed rate from ZE_Move_Speed_Slider instead. At 10 mm/s this queues
        /// "G0 R Z100 F600".
        /// </summary>
        private void Z_Move_100_A_Button_Click(object sender, RoutedEventArgs e)
        {

          Function.Push_Command_Send_Buffer("G0 R Z" + 100 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void Z_Move_10_A_Button_Click(object sender, RoutedEventArgs e)
        {

          Function.Push_Command_Send_Buffer("G0 R Z" + 10 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void Z_Move_1_A_Button_Click(object sender, RoutedEventArgs e)
        {

            Function.Push_Command_Send_Buffer("G0 R Z" + 1 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void Z_Move_0_1_A_Button_Click(object sender, RoutedEventArgs e)
        {

        Function.Push_Command_Send_Buffer("G0 R Z0.1" + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        /// <summary>
        /// E moves use the same relative G0 form with axis letter E and the Z/E speed. At 5 mm/s
        /// this queues "G0 R E100 F300".
        /// </summary>
        private void E_Move_100_A_Button_Click(object sender, RoutedEventArgs e)
        {

         Function.Push_Command_Send_Buffer("G0 R E" + 100 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void E_Move_10_A_Button_Click(object sender, RoutedEventArgs e)
        {

          Function.Push_Command_Send_Buffer("G0 R E" + 10 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void E_Move_1_A_Button_Click(object sender, RoutedEventArgs e)
        {

          Function.Push_Command_Send_Buffer("G0 R E" + 1 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void E_Move_0_1_A_Button_Click(object sender, RoutedEventArgs e)
        {

          Function.Push_Command_Send_Buffer("G0 R E0.1" + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void Z_Move_100_B_Button_Click(object sender, RoutedEventArgs e)
        {

         Function.Push_Command_Send_Buffer("G0 R Z" + -100 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void Z_Move_10_B_Button_Click(object sender, RoutedEventArgs e)
        {

         Function.Push_Command_Send_Buffer("G0 R Z" + -10 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void Z_Move_1_B_Button_Click(object sender, RoutedEventArgs e)
        {

         Function.Push_Command_Send_Buffer("G0 R Z" + -1 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void Z_Move_0_1_B_Button_Click(object sender, RoutedEventArgs e)
        {

         Function.Push_Command_Send_Buffer("G0 R Z-0.1" + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void E_Move_100_B_Button_Click(object sender, RoutedEventArgs e)
        {

          Function.Push_Command_Send_Buffer("G0 R E" + -100 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void E_Move_10_B_Button_Click(object sender, RoutedEventArgs e)
        {
        Function.Push_Command_Send_Buffer("G0 R E" + -10 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void E_Move_1_B_Button_Click(object sender, RoutedEventArgs e)
        {

          Function.Push_Command_Send_Buffer("G0 R E" +-1 + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        private void E_Move_0_1_B_Button_Click(object sender, RoutedEventArgs e)
        {
         Function.Push_Command_Send_Buffer("G0 R E-0.1" + " F" + Convert.ToInt32(60 * ZE_Move_Speed_Slider.Value));
        }

        /// <summary>
        /// Homing queues G28 with a single axis letter; HomeButton_Click sends G28 with no letter.
        /// </summary>
        private void X_homeButton_Click(object sender, RoutedEventArgs e)
        {
             Function.Push_Command_Send_Buffer("G28 X");
        }

        private void Y_homeButton_Click(object sender, RoutedEventArgs e)
        {
         Function.Push_Command_Send_Buffer("G28 Y");
        }

        private void Z_homeButton_Click(object sender, RoutedEventArgs e)
        {
           Function.Push_Command_Send_Buffer("G28 Z");
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            Function.Push_Command_Send_Buffer("G28");
        }

        /// <summary>
        /// These queue M702 and M701 without the status check made by Filament_unLoad_Button_Click
        /// and Filament_Load_Button_Click, and without angle brackets.
        /// </summary>
        private void UnLoadButton_Click(object sender, RoutedEventArgs e)
        {
             Function.Push_Command_Send_Buffer("M702");
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
             Function.Push_Command_Send_Buffer("M701");
        }

        /// <summary>
        /// Queues T0 only when LER_Printer.active_extruder is 1. If it is already 0, or holds any
        /// other value, nothing is queued.
        /// </summary>
        private void Extruder0_Click(object sender, RoutedEventArgs e)
        {
            if(LER_Printer.active_extruder==1)
            Function.Push_Command_Send_Buffer("T0");
        }

        /// <summary>
        /// Queues T1 only when the active extruder is 0; any other value queues nothing.
        /// </summary>
        private void Extruder1_Click(object sender, RoutedEventArgs e)
        {
            if (LER_Printer.active_extruder == 0)
            Function.Push_Command_Send_Buffer("T1");
        }


        #region hotend Temperature
        /// <summary>
        /// Stores the slider value as the new target and redraws "current℃ / target℃", for example
        /// "24℃ / 200℃". No command is sent while the slider moves.
        /// </summary>
        private void Hotend0_temperature_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            if (this.IsLoaded == false)
                return;
            LER_Printer.target_temperature_P0 = e.NewValue;
            Hotend0_temperature_Window.Text = LER_Printer.current_temperature_P0 + "℃ / " + LER_Printer.target_temperature_P0 + "℃";
        }

        /// <summary>
        /// Code 1 marks the hotend 0 slider as held. The other sliders use 2 to 6 and 9 to 11, and
        /// each release handler resets the code to 0.
        /// </summary>
        private void Hotend0_temperature_slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LER_PC.Move_Slider = 1;
        }

        private void Hotend0_temperature_slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The target is sent once on release, for example "<M104 T0 S200>". It is the slider's
            // double written with its default string, so a fractional slider value appears as it
            // is.
            Function.Push_Command_Send_Buffer("<M104 T0 S" + (LER_Printer.target_temperature_P0) + ">");
            LER_PC.Move_Slider = 0;
        }

        /// <summary>
        /// Same as hotend 0 for hotend 1: it updates the T1 target and text.
        /// </summary>
        private void Hotend1_temperature_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
                return;
            LER_Printer.target_temperature_P1 = e.NewValue;
            Hotend1_temperature_Window.Text = LER_Printer.current_temperature_P1 + "℃ / " + LER_Printer.target_temperature_P1 + "℃";

        }

        /// <summary>
        /// Code 2 marks the hotend 1 slider as held.
        /// </summary>
        private void Hotend1_temperature_slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LER_PC.Move_Slider = 2;
        }

        private void Hotend1_temperature_slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M104 T1 S" + (LER_Printer.target_temperature_P1) + ">");
            LER_PC.Move_Slider = 0;
        }

        /// <summary>
        /// Same pattern for the bed. Its command on release is M140 with no T parameter, and its
        /// held code is 3.
        /// </summary>
        private void Hotbed_temperature_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
                return;
            LER_Printer.target_temperature_B = e.NewValue;
            Hotbed_temperature_Window.Text = LER_Printer.current_temperature_B + "℃ / " + LER_Printer.target_temperature_B + "℃";
        }

        private void Hotbed_temperature_slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LER_PC.Move_Slider = 3;
        }

        private void Hotbed_temperature_slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M140 S" + (LER_Printer.target_temperature_B) + ">");
            LER_PC.Move_Slider = 0;
        }

        /// <summary>
        /// Raises the hotend 0 target by 1 while it is below 350. The text is written first;
        /// assigning the slider then raises Hotend0_temperature_slider_ValueChanged, which stores
        /// the slider's value back into the target and rewrites the text, so a lower slider Maximum
        /// wins. M104 is built last and carries that final target.
        /// </summary>
        private void Hotend0_up_Button_Click(object sender, RoutedEventArgs e)
        {
            if (LER_Printer.target_temperature_P0 < 350)
            {
                Hotend0_temperature_Window.Text = LER_Printer.current_temperature_P0 + "℃ / " + (++LER_Printer.target_temperature_P0) + "℃";
                Hotend0_temperature_slider.Value = LER_Printer.target_temperature_P0;
                Function.Push_Command_Send_Buffer("<M104 T0 S" + (LER_Printer.target_temperature_P0) + ">");
            }
            else
                return;
        }

        /// <summary>
        /// Lowers the target by 1 while it is above 0, with the same slider round trip before M104
        /// is queued. At 0 nothing happens.
        /// </summary>
        private void Hotend0_down_Button_Click(object sender, RoutedEventArgs e)
        {
            if (LER_Printer.target_temperature_P0 > 0)
            {

                Hotend0_temperature_Window.Text = LER_Printer.current_temperature_P0 + "℃ / " + (--LER_Printer.target_temperature_P0) + "℃";
                Hotend0_temperature_slider.Value = LER_Printer.target_temperature_P0;
                Function.Push_Command_Send_Buffer("<M104 T0 S" + (LER_Printer.target_temperature_P0) + ">");
            }
            else
                return;
        }

        /// <summary>
        /// Hotend 1 version of the up button: same limit of 350, same slider round trip, sends T1.
        /// </summary>
        private void Hotend1_up_Button_Click(object sender, RoutedEventArgs e)
        {
            if (LER_Printer.target_temperature_P1 < 350)
            {
                Hotend1_temperature_Window.Text = LER_Printer.current_temperature_P1 + "℃ / " + (++LER_Printer.target_temperature_P1) + "℃";
                Hotend1_temperature_slider.Value = LER_Printer.target_temperature_P1;
                Function.Push_Command_Send_Buffer("<M104 T1 S" + (LER_Printer.target_temperature_P1) + ">");
            }
            else
                return;
        }

        /// <summary>
        /// Hotend 1 version of the down button, stopping at 0 and sending T1.
        /// </summary>
        private void Hotend1_down_Button_Click(object sender, RoutedEventArgs e)
        {
            if (LER_Printer.target_temperature_P1 > 0)
            {

                Hotend1_temperature_Window.Text = LER_Printer.current_temperature_P1 + "℃ / " + (--LER_Printer.target_temperature_P1) + "℃";
                Hotend1_temperature_slider.Value = LER_Printer.target_temperature_P1;
                Function.Push_Command_Send_Buffer("<M104 T1 S" + (LER_Printer.target_temperature_P1) + ">");
            }
            else
                return;
        }

        /// <summary>
        /// The bed target goes up by 1 only while below 150 and is sent with M140 after the slider
        /// round trip.
        /// </summary>
        private void Hotbed_up_Button_Click(object sender, RoutedEventArgs e)
        {
            if (LER_Printer.target_temperature_B < 150)
            {
                Hotbed_temperature_Window.Text = LER_Printer.current_temperature_B + "℃ / " + (++LER_Printer.target_temperature_B) + "℃";
                Hotbed_temperature_slider.Value = LER_Printer.target_temperature_B;
                Function.Push_Command_Send_Buffer("<M140 S" + (LER_Printer.target_temperature_B) + ">");
            }
        }

        /// <summary>
        /// The bed target goes down by 1 only while above 0 and is sent with M140.
        /// </summary>
        private void Hotbed_down_Button_Click(object sender, RoutedEventArgs e)
        {
            if (LER_Printer.target_temperature_B > 0)
            {
                Hotbed_temperature_Window.Text = LER_Printer.current_temperature_B + "℃ / " + (--LER_Printer.target_temperature_B) + "℃";
                Hotbed_temperature_slider.Value = LER_Printer.target_temperature_B;
                Function.Push_Command_Send_Buffer("<M140 S" + (LER_Printer.target_temperature_B) + ">");
            }
        }

        #endregion
        #region fan speed
        /// <summary>
        /// Code 4 marks fan 0's slider as held.
        /// </summary>
        private void Fan0_slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LER_PC.Move_Slider = 4;
        }

        /// <summary>
        /// The percentage is scaled to 0 to 255 and rounded up. For example, 50% gives 127.5, sent
        /// as "&lt;M106 P0 S128&gt;"; 100% gives 255 and 0% gives 0.
        /// </summary>
        private void Fan0_slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M106 P0 S" + Math.Ceiling(LER_Printer.fan0 / 100 * 255) + ">");
            LER_PC.Move_Slider = 0;
        }

        /// <summary>
        /// Only stores and displays the percentage; the command is sent on release.
        /// </summary>
        private void Fan0_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
                return;
            LER_Printer.fan0 = e.NewValue;
            Fan0_Window.Text = LER_Printer.fan0 + "%";
        }

        /// <summary>
        /// Code 5 marks fan 1's slider as held.
        /// </summary>
        private void Fan1_slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LER_PC.Move_Slider = 5;
        }

        /// <summary>
        /// Fan 1 uses P1 with the same scaling, so 50% again sends S128.
        /// </summary>
        private void Fan1_slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Function.Push_Command_Send_Buffer("<M106 P1 S" + Math.Ceiling((LER_Printer.fan1) / 100 * 255) + ">");
            LER_PC.Move_Slider = 0;
        }

        private void Fan1_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
                return;
            LER_Printer.fan1 = e.NewValue;
            Fan1_Window.Text = LER_Printer.fan1 + "%";
        }
        #endregion
        #region Light color

        /// <summary>
        /// The light colour is rebuilt from the new hue and the current S and V in hsvColor. The R,
        /// G and B fields show that actual colour.
        /// </summary>
        private void SliderH_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
                return;
            hsvColor.H = e.NewValue;
            LER_Printer.lightColor = Function.ConvertHsvToRgb(hsvColor);
            // The slider foreground and swatch use the hue at full saturation and value, so they
            // show the pure hue even when V is low. A result equal to Colors.White is drawn as
            // grey 226,226,226 instead.
            Color color = Function.ConvertHsvToRgb(new ColorHSV { H = e.NewValue, S = 1, V = 1 });
            if(color == Colors.White)
            {
                // Color is a struct, so these assignments change only the local copy used for the
                // brushes, not LER_Printer.lightColor.
                color.R = 226;
                color.G = 226;
                color.B = 226;
            }
            SliderH.Foreground = new SolidColorBrush(color);
            light_color_window.Background = new SolidColorBrush(color);
            light_color_r_window.Text = LER_Printer.lightColor.R.ToString();
            light_color_g_window.Text = LER_Printer.lightColor.G.ToString();
            light_color_b_window.Text = LER_Printer.lightColor.B.ToString();
        }

        /// <summary>
        /// Changes only the value component. Unlike SliderH, it paints the swatch with the actual
        /// light colour.
        /// </summary>
        private void SliderV_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
                return;
            hsvColor.V = e.NewValue;
            LER_Printer.lightColor = Function.ConvertHsvToRgb(hsvColor);
            light_color_window.Background = new SolidColorBrush(LER_Printer.lightColor);
            light_color_r_window.Text = LER_Printer.lightColor.R.ToString();
            light_color_g_window.Text = LER_Printer.lightColor.G.ToString();
            light_color_b_window.Text = LER_Printer.lightColor.B.ToString();
        }

        /// <summary>
        /// Only digits pass. Numbers above 255 can still be typed; byte.TryParse in
        /// Light_color_window_TextChanged then refuses them.
        /// </summary>
        private void Light_color_r_window_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[0-9]*$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void Light_color_g_window_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[0-9]*$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void Light_color_b_window_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[0-9]*$");
            e.Handled = !regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Each field passes itself as sender, because the shared handler checks the keyboard focus
        /// of the TextBox that changed.
        /// </summary>
        private void Light_color_r_window_TextChanged(object sender, TextChangedEventArgs e)
        {
            Light_color_window_TextChanged(sender);
        }

        private void Light_color_g_window_TextChanged(object sender, TextChangedEventArgs e)
        {
            Light_color_window_TextChanged(sender);
        }

        private void Light_color_b_window_TextChanged(object sender, TextChangedEventArgs e)
        {
            Light_color_window_TextChanged(sender);
        }

        /// <summary>
        /// A typed R, G or B value sets the light colour and hsvColor, so a following SliderV move
        /// keeps that colour. No command is sent and no slider is moved.
        /// </summary>
        private void Light_color_window_TextChanged(object sender)
        {
            // The sliders write the three fields one at a time from lightColor; a field without
            // keyboard focus is being written by them, and the others are not written yet.
            if (this.IsLoaded == false || ((TextBox)sender).IsKeyboardFocused == false)
                return;
            byte r, g, b;
            // All three fields must parse as bytes, 0 to 255, before anything changes. "300" or an
            // empty field in any of them leaves the colour and hsvColor as they were.
            if (byte.TryParse(light_color_r_window.Text, out r) && byte.TryParse(light_color_g_window.Text, out g) && byte.TryParse(light_color_b_window.Text, out b))
            {
                LER_Printer.lightColor = Color.FromRgb(r, g, b);
                hsvColor = Function.ConvertRgbToHsv(LER_Printer.lightColor);
                light_color_window.Background = new SolidColorBrush(LER_Printer.lightColor);
            }
        }

        /// <summary>
        /// Sends the three field texts as they stand, with green under the letter U, for example
        /// "&lt;M150 R255 U128 B0&gt;".
        /// </summary>
        private void SliderV_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsLoaded == false)
                return;
            Function.Push_Command_Send_Buffer("<M150 R" + light_color_r_window.Text + " U" + light_color_g_window.Text + " B" + light_color_b_window.Text + ">");
        }

        /// <summary>
        /// Same command as on SliderV release, built from the same three fields.
        /// </summary>
        private void SliderH_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsLoaded == false)
                return;
            Function.Push_Command_Send_Buffer("<M150 R" + light_color_r_window.Text + " U" + light_color_g_window.Text + " B" + light_color_b_window.Text + ">");
        }

        /// <summary>
        /// Sends SliderS's own value as the M150 S parameter. In this code it doesn't touch
        /// hsvColor or the R, G and B fields.
        /// </summary>
        private void SliderS_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsLoaded == false)
                return;
            Function.Push_Command_Send_Buffer("<M150 S" + SliderS.Value + ">");
        }
        #endregion
        #region Servo Angle

        /// <summary>
        /// Code 6 marks the servo slider as held.
        /// </summary>
        private void Servo_angle_slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LER_PC.Move_Slider = 6;
        }

        /// <summary>
        /// Sends the field text, which the slider's ValueChanged keeps equal to the slider value,
        /// for example "&lt;M280 S90&gt;".
        /// </summary>
        private void Servo_angle_slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsLoaded)
                Function.Push_Command_Send_Buffer("<M280 S"+ Servo_angle_Window .Text+ ">");
            LER_PC.Move_Slider = 0;
        }

        private void Servo_angle_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
                return;

                Servo_angle_Window.Text = e.NewValue.ToString();
        }

        /// <summary>
        /// The field is parsed with Convert.ToInt16, so it must hold a whole number; text such as
        /// "90.5" or an empty field throws FormatException. The angle is capped at 180 and queued
        /// even when it is already there, and the slider is not moved.
        /// </summary>
        private void Servo_angle_up_Button_Click(object sender, RoutedEventArgs e)
        {

            int temp = Convert.ToInt16(Servo_angle_Window.Text);
            temp++;
            if (temp > 180) temp = 180;
            Servo_angle_Window.Text = temp.ToString();
            Function.Push_Command_Send_Buffer("<M280 S" + Servo_angle_Window.Text + ">");
            return;    
        }

        /// <summary>
        /// Same as the up button with a floor of 0; at 0 another "&lt;M280 S0&gt;" is queued.
        /// </summary>
        private void Servo_angle_down_Button_Click(object sender, RoutedEventArgs e)
        {
            int temp = Convert.ToInt16(Servo_angle_Window.Text);
            temp--;
            if (temp < 0) temp = 0;
            Servo_angle_Window.Text = temp.ToString();
            Function.Push_Command_Send_Buffer("<M280 S" + Servo_angle_Window.Text + ">");
            return;
        }
        #endregion
        #region Printing
        #region Pause/Continue printing

        /// <summary>
        /// The caption picks the command: "Pause" queues M25 and "Continue" queues M24. This method
        /// doesn't change the caption, and any other caption sends nothing.
        /// </summary>
        private void Pause_Continue_Printing_Button_Click(object sender, RoutedEventArgs e)
        {


            if (Pause_Continue_Printing_Button.Content.ToString() == "Pause")
            {

                Function.Push_Command_Send_Buffer("<M25>");

            }
            if (Pause_Continue_Printing_Button.Content.ToString() == "Continue")
            {

                Function.Push_Command_Send_Buffer("<M24>");
            }

        }
        #endregion
        #region stop printing
        /// <summary>
        /// Yes queues "&lt;M2 S1&gt;" and No queues "&lt;M2 S0&gt;". Cancel is the default, and it
        /// is also what closing the box returns; it queues nothing.
        /// </summary>
        private void Stop_printing_Button_Click(object sender, RoutedEventArgs e)
        {

            MessageBoxResult Result = MessageBox.Show("Do you want to save the printing progress?\r\nIf the printing progress is saved, please select the file to continue printing through the 3.5-inch LCD screen and execute", "Save", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
            if (Result == MessageBoxResult.Yes)
            {

                Function.Push_Command_Send_Buffer("<M2 S1>");
            }
            if (Result == MessageBoxResult.No)
            {

                Function.Push_Command_Send_Buffer("<M2 S0>");
            }

        }
        #endregion
        #region Factors

        /// <summary>
        /// Code 9 marks the feed-rate slider as held.
        /// </summary>
        private void Feedrate_Multiple_Slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LER_PC.Move_Slider = 9;
        }

        /// <summary>
        /// Sends the mirrored text on release, for example "&lt;M220 S120&gt;".
        /// </summary>
        private void Feedrate_Multiple_Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            if (this.IsLoaded)
                Function.Push_Command_Send_Buffer("<M220 S" + Feedrate_Multiple_Value.Text + ">");
            LER_PC.Move_Slider = 0;
        }

        /// <summary>
        /// Convert.ToInt32 needs a whole number in the field. The value goes up only below 200, so
        /// 200 is the highest reached, and these buttons don't move the slider.
        /// </summary>
        private void Feedrate_multiple_up_button_Click(object sender, RoutedEventArgs e)
        {
            int temp = Convert.ToInt32(Feedrate_Multiple_Value.Text);
            if (temp< 200)
            {
                temp++;
                Feedrate_Multiple_Value.Text = temp.ToString();
                Function.Push_Command_Send_Buffer("<M220 S" + Feedrate_Multiple_Value.Text + ">");
            }
        }

        private void Feedrate_multiple_down_button_Click(object sender, RoutedEventArgs e)
        {int temp = Convert.ToInt32(Feedrate_Multiple_Value.Text);
            // Decrements only above 10, so the lowest value reached is 10, the slider minimum.
            if(temp >10)
            {
                temp--;
                Feedrate_Multiple_Value.Text = temp.ToString();
                Function.Push_Command_Send_Buffer("<M220 S" + Feedrate_Multiple_Value.Text + ">");
            }

        }

        /// <summary>
        /// Mirrors the slider into the field with the default ToString, which the up and down
        /// buttons later parse.
        /// </summary>
        private void Feedrate_Multiple_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
                return;
            Feedrate_Multiple_Value.Text = e.NewValue.ToString();

        }

        /// <summary>
        /// Code 10 marks the extrusion slider as held.
        /// </summary>
        private void Extrusion_Multiple_Slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LER_PC.Move_Slider = 10;
        }

        /// <summary>
        /// Sends the mirrored text as M221 on release, for example "&lt;M221 S100&gt;".
        /// </summary>
        private void Extrusion_Multiple_Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsLoaded)
                Function.Push_Command_Send_Buffer("<M221 S" + Extrusion_Multiple_Value.Text + ">");
            LER_PC.Move_Slider = 0;
        }

        private void Extrusion_Multiple_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
                return;
            Extrusion_Multiple_Value.Text = e.NewValue.ToString();

        }
        

        /// <summary>
        /// Same limits and parsing as the feed-rate buttons, sent with M221.
        /// </summary>
        private void Extrusion_multiple_up_button_Click(object sender, RoutedEventArgs e)
        {
            int temp = Convert.ToInt32(Extrusion_Multiple_Value.Text);
            if(temp< 200)
            {
                temp++;
                Extrusion_Multiple_Value.Text = temp.ToString();
                Function.Push_Command_Send_Buffer("<M221 S" + Extrusion_Multiple_Value.Text + ">");
            }
        }

        /// <summary>
        /// Stops at 10 like the feed-rate down button, and sends M221.
        /// </summary>
        private void Extrusion_multiple_down_button_Click(object sender, RoutedEventArgs e)
        {
            int temp = Convert.ToInt32(Extrusion_Multiple_Value.Text);
            if (temp > 10)
            {
                temp--;
                Extrusion_Multiple_Value.Text = temp.ToString();
                Function.Push_Command_Send_Buffer("<M221 S" + Extrusion_Multiple_Value.Text + ">");
            }
        }
        #endregion
        #region Linear Advance factors 
        /// <summary>
        /// Code 11 marks the linear advance slider as held.
        /// </summary>
        private void Linear_Advance_Slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LER_PC.Move_Slider = 11;
        }

        /// <summary>
        /// Sends the mirrored K value on release, for example "&lt;M900 K0.05&gt;".
        /// </summary>
        private void Linear_Advance_Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsLoaded)
                Function.Push_Command_Send_Buffer("<M900 K" + Linear_Advance_Value.Text + ">");
            LER_PC.Move_Slider = 0;
        }

        private void Linear_Advance_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {if (this.IsLoaded == false)
                return;
                 Linear_Advance_Value.Text = e.NewValue.ToString();
        }

        private void Linear_advance_up_button_Click(object sender, RoutedEventArgs e)
        {
            double temp = Convert.ToDouble(Linear_Advance_Value.Text);
            if (temp< 10)
            {
                temp+=0.01;
                Linear_Advance_Value.Text = temp.ToString();
                Function.Push_Command_Send_Buffer("<M900 K" + Linear_Advance_Value.Text + ">");
            }
        }

        /// <summary>
        /// Steps K down by 0.01 while it is above 0 and sends the new text with M900.
        /// </summary>
        private void Linear_advance_down_button_Click(object sender, RoutedEventArgs e)
        {
            double temp = Convert.ToDouble(Linear_Advance_Value.Text);
            if (temp > 0)
            {
                temp-=0.01;
                Linear_Advance_Value.Text = temp.ToString();
                Function.Push_Command_Send_Buffer("<M900 K" + Linear_Advance_Value.Text + ">");
            }
        }

        #endregion
        #region power off check

        /// <summary>
        /// The IsLoaded guard stops the check state set by XAML from sending M87. After loading,
        /// unchecking queues "&lt;M87 S0&gt;".
        /// </summary>
        private void Power_Auto_Off_Check_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded == false)
                return;
            Function.Push_Command_Send_Buffer("<M87 S0>");
        }

        /// <summary>
        /// Checking after load queues "&lt;M87 S1&gt;".
        /// </summary>
        private void Power_Auto_Off_Check_Checked(object sender, RoutedEventArgs e)
        {if (this.IsLoaded == false)
                return;
            Function.Push_Command_Send_Buffer("<M87 S1>");
        }
        #endregion
        #region Filament Change
        #region Filament Load

        /// <summary>
        /// Only LER_Printer.status 4 is accepted; any other status shows the message and queues
        /// nothing.
        /// </summary>
        private void Filament_Load_Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded == false)
                return;
            if (LER_Printer.status != 4) {
                MessageBox.Show("The printer can only load the filament in the pause mode. Please pause the current printing before executing the filament load", "Filament loading tips", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            Function.Push_Command_Send_Buffer("<M701>");
        }

        /// <summary>
        /// Same status 4 rule as loading, then queues "&lt;M702&gt;".
        /// </summary>
        private void Filament_unLoad_Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded == false)
                return;
            if (LER_Printer.status != 4) {
                MessageBox.Show("The printer can only unload the filament in the pause mode. Please pause the current printing before executing the filament unload", "Filament unloading tips", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            Function.Push_Command_Send_Buffer("<M702>");
        }
        #endregion
        #endregion
       
        #region  printing Z offset
        /// <summary>
        /// Only LER_Printer.status 3 is accepted. Each click queues one "&lt;M329 S0.05 R&gt;", a
        /// +0.05 step.
        /// </summary>
        private void Z_up_Button_Click(object sender, RoutedEventArgs e)
        {if (this.IsLoaded == false)
                return;
            if (LER_Printer.status != 3) {
                MessageBox.Show("Z-axis fine-tuning is effective only when the printer is printing", "Z-axis fine-tuning tips", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
              Function.Push_Command_Send_Buffer("<M329 S0.05" + " R>");

        }

        /// <summary>
        /// Same status 3 rule; each click queues "&lt;M329 S-0.05 R&gt;", a −0.05 step.
        /// </summary>
        private void Z_down_Button_Click(object sender, RoutedEventArgs e)
        {if (this.IsLoaded == false)
                return;
            if (LER_Printer.status != 3) {
                MessageBox.Show("Z-axis fine-tuning is effective only when the printer is printing", "Z-axis fine-tuning tips", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            Function.Push_Command_Send_Buffer("<M329 S-0.05" + " R>");

        }
        #endregion

        #endregion

    }
    #endregion

    #region Other

    public partial class MainWindow : Window
    {
        #region Communication link method

        /// <summary>
        /// The combo box is emptied on the UI thread, then Function.Search_3Dprinter_Port runs on a
        /// new thread. As a background thread, it does not keep the process alive when the
        /// application exits.
        /// </summary>
        private void Search_3Dprinter_Port()
        {
            Printer_IP_ComboBox.Items.Clear();
            Thread thread = new Thread(Function.Search_3Dprinter_Port);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Switches to Wi-Fi mode, link_method 0. It looks up this PC's IP address, sets port
        /// "1208", shows both, and swaps the printer labels from serial to IP. Any exception from
        /// GetPC_IP shows a message and dashes in place of the address and port, and the mode
        /// switch still completes.
        /// </summary>
        private void WiFiLink_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded == false)
                return;
            try
            {
                LER_PC.IP = Function.GetPC_IP();
                LER_PC.IP_Port = "1208";
            }
            catch
            {
                MessageBox.Show("Failed to get computer IP address", "Attention");
                LER_PC.IP = "---.---.---.---";
                LER_PC.IP_Port = "-----";
            }
            PC_IP_TextBlock.Text = LER_PC.IP;
            PC_Port_TextBlock.Text = LER_PC.IP_Port;
            LER_PC.link_method = 0;
            Printer_IP_TextBlock.Visibility = Visibility.Visible;
            Printer_IPPort_TextBlock.Visibility = Visibility.Visible;
            Printer_Port_value_TextBlock.Visibility = Visibility.Visible;
            Printer_BaudRate_TextBlock.Visibility = Visibility.Collapsed;
            Printer_SerialPort_TextBlock.Visibility = Visibility.Collapsed;
            // A search starts only when the PC address group was collapsed, which marks a switch
            // from serial mode. Re-checking while already in Wi-Fi mode does not search again.
            if (PCIP_GroupBox.Visibility == Visibility.Collapsed)
            {
                PCIP_GroupBox.Visibility = Visibility.Visible;
                this.Search_3Dprinter_Port();
            }
        }

        /// <summary>
        /// Switches to serial mode, link_method 1. The IP labels are hidden and the baud rate and
        /// serial port labels shown; no PC address is looked up.
        /// </summary>
        private void SerialPortLink_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded == false)
                return;
            LER_PC.link_method = 1;
            Printer_IP_TextBlock.Visibility = Visibility.Collapsed;
            Printer_IPPort_TextBlock.Visibility = Visibility.Collapsed;
            Printer_Port_value_TextBlock.Visibility = Visibility.Collapsed;
            Printer_BaudRate_TextBlock.Visibility = Visibility.Visible;
            Printer_SerialPort_TextBlock.Visibility = Visibility.Visible;
            // Searches only when the PC address group was visible, which marks a switch from Wi-Fi
            // mode.
            if (PCIP_GroupBox.Visibility == Visibility.Visible)
            {
                PCIP_GroupBox.Visibility = Visibility.Collapsed;
                this.Search_3Dprinter_Port();
            }    
        }

        /// <summary>
        /// Restarts the search for the current link mode, emptying the port list first.
        /// </summary>
        private void PortRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Search_3Dprinter_Port();
        }
        #endregion

        //KillButton
        private void KillButton_Click(object sender, RoutedEventArgs e)
        {
            // Only while connected. The queue is emptied by setting its write and read indexes to
            // 0 and blanking every slot. M112 then goes straight out through Function.Send_string
            // instead of Push_Command_Send_Buffer.
            if (LER_Printer.connect_status)
            {
                LER_PC.send_buffer_wp = 0;
                LER_PC.send_buffer_rp = 0;
                for (int i = 0; i < LER_PC.send_buffer.Length; i++)LER_PC.send_buffer[i] = "";
                // The string carries its own CR LF line ending.
                Function.Send_string("M112\r\n");
            }
        }

    }
    #endregion

}
