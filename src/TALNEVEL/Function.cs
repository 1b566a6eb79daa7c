/*
 * Runs the PC side of a link to a 3D printer over UDP or a serial port: it finds printers,
 * connects, queues and sends commands, streams Gcode files in packets, and parses the replies into
 * UI updates. Connect_3Dprinter runs Link_Test and then starts a background task in Process_Data,
 * which loops Send_Data, Receive_data and Parse_data until connect_status turns false. A
 * one-second timer polls status with M86 outside the queue and also acts as the file-transfer
 * watchdog. Commands pass through a ring buffer (send_buffer with the indexes send_buffer_wp and
 * send_buffer_rp) and go out one at a time under send_enable. A slot is released only when the
 * matching reply ending in "ok\r\n" is parsed, or when a status-reply timeout drops it. Shared
 * state lives in static fields of LER_PC, LER_Printer and MainWindow.MW, and every UI change goes
 * through a dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace TALNEVEL
{
    /// <summary>
    /// All members are static. The class's own static fields (speed timer, change counters, display
    /// accumulator, transfer lock) are shared by the data thread, the timer callbacks and the UI
    /// thread.
    /// </summary>
    public class Function
    {
        /////////////////////////////////////////////////////////////////////////////////////
        #region 字符串处理函数
        /// <summary>
        /// 获取字符串中指定字符后的内容
        /// </summary>
        /// <param name="str"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static string ParsingString(string str, string start)
        {
            // Uses a lookbehind for the key, then takes characters lazily up to the first space
            // after it, across line breaks. For example, ParsingString("N 12 ok", "N ") yields
            // "12". The key is placed into the pattern as it is, so callers pass plain keys such
            // as "N ", "N:" and "IP ".
            Regex regex = new Regex("(?<=(" + start + "))[.\\s\\S]*?(?=( ))", RegexOptions.Multiline | RegexOptions.Singleline);
            // If there is no space after the key, or the key is absent, the match fails and Value
            // is an empty string.
            return regex.Match(str).Value;
        }
        #endregion

        /// <summary>
        /// 发送字符串命令到 3D 打印机
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns>返回发送命令的字节长度.可用于计算发送数据总长度</returns>
        public static int Send_string(string cmd)
        {
            // A result of -1 means nothing was sent: link_method is neither 0 nor 1, the serial
            // port is closed, or the UDP send threw.
            int send_length = -1;
            if (LER_PC.link_method == 0) //无线连接方式
            {
                try
                {
                    // The command is encoded as GBK, so for non-ASCII text the byte count differs
                    // from cmd.Length.
                    Byte[] sendBytes = Encoding.GetEncoding("GBK").GetBytes(cmd);
                    // UdpClient.Send returns the number of bytes handed to the socket, which
                    // becomes the return value.
                    send_length = LER_PC.UDP.Send(sendBytes, sendBytes.Length, LER_Printer.EndPoint);
                }
                catch (Exception ex)
                {
                    // After the message box the method still returns -1, and OneSecond_Timer then
                    // skips the send counter update.
                    MessageBox.Show(ex.Message, "UDP Send Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else if (LER_PC.link_method == 1) //串口连接方式
            {
                if (LER_PC.SerialPort.IsOpen == true)
                {
                    // The encoding is set again on every call so that SerialPort.Write(string)
                    // encodes as GBK, the same as the UDP path.
                    LER_PC.SerialPort.Encoding = Encoding.GetEncoding("GBK");
                    LER_PC.SerialPort.Write(cmd);
                    // On the serial path the length is counted in characters, not encoded bytes.
                    send_length = cmd.Length;
                }
            }
            return send_length;
        }

        #region 颜色转换
        /// <summary>
        /// HSV颜色转换RGB颜色
        /// </summary>
        /// <param name="colorhsv">hsv颜色模型</param>
        /// <returns></returns>
        public static Color ConvertHsvToRgb(ColorControl.ColorHSV colorhsv)//hsv颜色模型 H:色相 V:色亮度
        {
            // H is not in degrees. It runs over five 256-wide segments (0–1279), each ramping one
            // channel while the others stay at 0 or 255; H below 0 means a grey built from white.
            // For example, H=300 and V=0.5 fall in the second segment: (211,255,0) scaled to
            // (105.5,127.5,0), which becomes the bytes (106,128,0).
            double[] RGB = new double[3];
            if (colorhsv.H < 0) { RGB[0] = 255; RGB[1] = 255; RGB[2] = 255; }
            else if (colorhsv.H < 256) { RGB[0] = 255;  RGB[1] = (colorhsv.H); RGB[2] = 0; }
            else if (colorhsv.H < 512) { RGB[0] = 511 - colorhsv.H; RGB[1] = 255;  RGB[2] = 0; }
            else if (colorhsv.H < 768) { RGB[0] = 0;  RGB[1] = 255; RGB[2] = colorhsv.H - 512; }
            else if (colorhsv.H < 1024) { RGB[0] = 0; RGB[1] = 1023 - colorhsv.H; RGB[2] = 255; }
            else { RGB[0] = colorhsv.H - 1024; RGB[1] = 0; RGB[2] = 255; }

            // V is a brightness fraction in 0..1 as produced by ConvertRgbToHsv. Convert.ToByte
            // throws OverflowException outside 0–255, so V must not exceed 1 and H must stay below
            // 1280.
            RGB[0] = RGB[0] * colorhsv.V; RGB[1] = RGB[1] * colorhsv.V; RGB[2] = RGB[2] * colorhsv.V;

            // Convert.ToByte(double) rounds to the nearest integer, with halves going to the even
            // value, which is why 105.5 becomes 106.
            return Color.FromRgb(Convert.ToByte(RGB[0]), Convert.ToByte(RGB[1]), Convert.ToByte(RGB[2]));
        }

        /// <summary>
        /// RGB颜色转换HSV颜色
        /// </summary>
        /// <param name="color">RGB颜色</param>
        /// <returns></returns>
        public static ColorControl.ColorHSV ConvertRgbToHsv(Color color)
        {
            // Inverse of ConvertHsvToRgb. V is the largest channel divided by 255, and the
            // channels are then stretched so the largest becomes 255 before H is read off the
            // segment pattern. For example, (200,50,0) gives V≈0.784, stretched to (255,64,0), so
            // H=64; converting back gives (200,50,0).
            double temp = 0;
            ColorControl.ColorHSV hsv = new ColorControl.ColorHSV();
            double red = color.R / 255.0;
            double green = color.G / 255.0;
            double blue = color.B / 255.0;
            temp = red;
            if (green > temp)
            {
                temp = green;
            }
            if (blue > temp)
            {
                temp = blue;
            }
            hsv.V = temp;
            // Dividing a 0–255 value by the 0..1 fraction V scales it by 255/max. The clamps that
            // follow absorb rounding that lands just above 255.
            red = Math.Round(color.R / hsv.V);
            green = Math.Round(color.G / hsv.V);
            blue = Math.Round(color.B / hsv.V);
            if (red > 255) { red = 255; }
            if (green > 255) { green = 255; }
            if (blue > 255) { blue = 255; }
            // Equal channels are grey. H=-1 tells ConvertHsvToRgb to rebuild white scaled by V.
            if ((red == green) && (red == blue))
            {
                hsv.H = -1;
            }
            else
            {
                // Each branch inverts one segment of ConvertHsvToRgb by checking which channel is
                // pinned at 255 and which at 0. A colour where no channel is 0 after stretching,
                // such as (255,128,64), matches none of them, and H keeps the value set by the
                // ColorHSV constructor.
                if ((red == 255) && (blue == 0))
                { hsv.H = green; }
                else if (green == 255 && blue == 0)
                { hsv.H = 511 - red; }
                else if (red == 0 && green == 255)
                { hsv.H = 512 + blue; }
                else if (red == 0 && blue == 255)
                { hsv.H = 1023 - green; }
                else if (green == 0 && blue == 255)
                { hsv.H = 1024 + red; }
            }
            return hsv;
        }
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 获取 电脑 IP 地址
        /// <summary>
        /// 获取 电脑 IP 地址
        /// </summary>
        /// <returns>返回一个 IP 地址</returns>        
        public static string GetPC_IP()
        {
            try
            {
                // Resolves this machine's own host name and returns the first IPv4 address in the
                // order DNS lists them. IPv6 entries are skipped.
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                for (int i = 0; i < host.AddressList.Length; i++)
                {
                    if (host.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        return host.AddressList[i].ToString();
                    }
                }
                // An empty string means no IPv4 address was found. The catch branch also returns
                // an empty string, after showing the error.
                return String.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Get PC IP error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return String.Empty;
            }
        }
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 推入发送命令到发送缓冲区
        /// <summary>
        /// 将发送命令推入发送缓存
        /// </summary>
        /// <param name="cmd">发送的指令</param>
        /// <returns></returns>
        public static bool Push_Command_Send_Buffer(string cmd)
        {
            // While disconnected, nothing is queued and false is returned without a message.
            if (LER_Printer.connect_status == true)
            {
                // One slot always stays empty so that wp == rp can mean "empty". With a buffer
                // size of 8, at most 7 commands fit: wp=7 and rp=0 give next index 0, which equals
                // rp, so the buffer is full.
                int next_write_index = (LER_PC.send_buffer_wp + 1) % LER_PC.send_buffer_size;
                if (next_write_index == LER_PC.send_buffer_rp)  //判断发送缓冲区是否已经满
                {
                    MessageBox.Show("The current command send buffer is full!!\r\n Please wait for the previous command to be sent!!", "Talnevel Command Send Buffer Full", MessageBoxButton.OK, MessageBoxImage.None);
                    return false;
                }
                // The line ending is added here, so callers pass bare commands such as "<M20 S:>".
                // Send_Command sends the slot text unchanged.
                LER_PC.send_buffer[LER_PC.send_buffer_wp] = cmd+"\r\n";    //发送指令 
                // wp moves only after the slot is written, so Send_Command on the data thread
                // never reads a slot that is still empty when rp != wp.
                LER_PC.send_buffer_wp = next_write_index;
                return true;
            }
            return false;
        }
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 在字符串 str_source 中寻找字符串 str_key 后面的数值,并返回该字符串,并刷新 str_source
        /// <summary>
        /// 获取字符串中键值的数据
        /// </summary>
        /// <param name="str_source">包含键值的字符串</param>
        /// <param name="str_key">键值</param>
        /// <param name="str_remain">分割后剩余的字符串</param>
        /// <returns>返回 str_source 字符串中 str_key 之后的数据</returns>
        private static string Get_String_Value(string str_source, string str_key, out string str_remain)
        {
            // Scans after the first occurrence of str_key and collects digits, one decimal point
            // and one leading sign. Characters before the number starts are skipped, and scanning
            // stops at the first other character after it. For example, "T0:205.3 /210.0" with key
            // "T0:" returns "205.3" and leaves " /210.0" as the remainder.
            int index, j;
            string value_str = "";
            bool UseSmallKey = false;
            // Only the first occurrence of the key is used. Keys that appear earlier inside
            // another field would be picked up first.
            index = str_source.IndexOf(str_key);
            if (index >= 0)
            {
                index += (str_key.Length );
                String source_str = str_source.Substring(index);
                for (j = 0; j < source_str.Length; j++)
                {
                    // char.IsNumber accepts any Unicode numeric character, not only 0–9.
                    if (char.IsNumber(source_str, j))
                    {
                        value_str += source_str.Substring(j, 1);
                    }
                    else if ((source_str.Substring(j, 1) == (".")) && (UseSmallKey == false))     //遇到小数点
                    {
                        UseSmallKey = true;
                        // j is 0 only when the dot directly follows the key, so ".5" becomes
                        // "0.5". A dot reached after skipped characters is not prefixed.
                        if (j == 0)   //当小数点是第一个字符时，添加 "0"
                        {
                            value_str += "0";
                        }
                        value_str += source_str.Substring(j, 1);
                    }
                    else if ((source_str.Substring(j, 1) == ("-")) && (value_str == ("")))    //遇到 - 号
                    {
                        value_str += source_str.Substring(j, 1);
                    }
                    else if ((source_str.Substring(j, 1) == ("+")) && (value_str == ("")))    //遇到 + 号
                    {
                        value_str += source_str.Substring(j, 1);
                    }
                    else
                    {
                        // Before the number starts, unrelated characters are skipped (value_str is
                        // still empty). After it starts, the first such character ends the scan
                        // with j pointing at it.
                        if (value_str != "")  //遇到非数字字符且value_str字符串不为空则停止增加字符
                        {
                            break;
                        }
                        else { value_str = ""; }
                    }
                }
                // The remainder starts at the character that stopped the scan. If the scan reached
                // the end, j equals the length and the remainder is empty.
                str_remain = str_source.Substring(index + j);
                return value_str;
            }
            else
            {
                str_remain = str_source;
                return ("");
            }
        }
        #endregion

        #region 计算文件传输速度
        /// <summary>
        /// Created and started in Gcode_ReplyParse when M828 succeeds, and released by
        /// File_TransferEnd or Reset_Connect.
        /// </summary>
        static System.Timers.Timer Transfer_speed_timer = null;
        /// <summary>
        /// Read by Send_File when it updates the progress window.
        /// </summary>
        static int file_transfer_speed = 0;
        /// <summary>
        /// Reset to 0 when a transfer starts, so the first tick measures from the start of the
        /// file.
        /// </summary>
        static long prev_file_position = 0;
        private static void Calculation_FileTransferSpeed(System.Object sender, EventArgs e)
        {
            // Runs once a second on a thread-pool thread. The bytes the stream advanced since the
            // last tick, integer-divided by 1024, give KB/s. For example, an advance of 72100
            // bytes (50 packets of 1442) shows as 70.
            file_transfer_speed = (int)(LER_PC.Gcode_FS.Position - prev_file_position)/1024;  //KB/s
            prev_file_position = LER_PC.Gcode_FS.Position;
        }
        #endregion
        #region 发送文件或指令
        /// <summary>
        /// Sends at most one packet per call, and only after a "N " reply has set
        /// Gcode_send_enable. The flag is cleared after sending, so the next packet waits until the
        /// printer names the next packet number.
        /// </summary>
        private static void Send_File()
        {
            //文件传输
            if (LER_PC.Gcode_send_enable == true)
            {
                // Each packet holds an 8-byte header followed by up to 1442 data bytes read
                // straight into offset 8.
                byte[] SendBytes = new byte[1450];           //发送数据缓冲区
                int m_sendlen = 1450 - 8;
                // The file offset comes from the packet number the printer asked for, not from the
                // previous read. A repeated N resends that chunk; for example, N=3 reads from
                // offset 4326.
                LER_PC.Gcode_FS.Position = LER_PC.Gcode_File_Count * m_sendlen;
                // Once the offset reaches the file length, nothing is sent and Gcode_send_enable
                // stays set until the printer's completion reply ends the transfer.
                if (LER_PC.Gcode_FS.Position < LER_PC.Gcode_FS.Length)  //判断是否最后一包
                {
                    int Read_len = 0;
                    // The final chunk is shorter than 1442, and only its actual length is read.
                    if (LER_PC.Gcode_FS.Length - LER_PC.Gcode_FS.Position < m_sendlen) //最后一包
                    {
                        Read_len = LER_PC.Gcode_FS.Read(SendBytes, 8, (int)(LER_PC.Gcode_FS.Length - LER_PC.Gcode_FS.Position));
                    }
                    else
                    {
                        Read_len = LER_PC.Gcode_FS.Read(SendBytes, 8, m_sendlen);
                    }
                    // The checksum is a running XOR over every data byte (bytes 8 to Read_len + 7),
                    // stored in header byte 6.
                    byte CheckSum = 0;
                    for (int i = 8; i < Read_len + 8; i++)
                    {
                        CheckSum = (byte)(CheckSum ^ SendBytes[i]);
                    }
                    // Header layout: byte 0 is 0xAA and byte 7 is 0x55, bytes 1–3 hold the low 24
                    // bits of the packet number and bytes 4–5 the data length, both high byte
                    // first. For example, packet 300 with 1442 bytes gives 00 01 2C and 05 A2.
                    SendBytes[0] = (0xaa);
                    SendBytes[1] = (byte)((LER_PC.Gcode_File_Count >> 16) & (0x000000FF));
                    SendBytes[2] = (byte)((LER_PC.Gcode_File_Count >> 8) & (0x000000FF));
                    SendBytes[3] = (byte)((LER_PC.Gcode_File_Count >> 0) & (0x000000FF));
                    SendBytes[4] = (byte)((Read_len >> 8) & (0x00FF));
                    SendBytes[5] = (byte)((Read_len) & (0x00FF));
                    SendBytes[6] = CheckSum;
                    SendBytes[7] = (0x55);

                    if (LER_PC.link_method == 0)  //无线连接方式
                    {
                        try
                        {
                            // Only the header plus the bytes actually read are sent, not the full
                            // 1450-byte array.
                            LER_PC.UDP.Send(SendBytes, Read_len + 8, LER_Printer.EndPoint);
                            // Each packet sent resets the counter that the one-second watchdog
                            // checks.
                            LER_Printer.ReplyTimeout = 0;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, "UDP Send Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    else if (LER_PC.link_method == 1)  //串口连接方式
                    {
                        if (LER_PC.SerialPort.IsOpen == true)
                        {
                            LER_PC.SerialPort.Write(SendBytes, 0, Read_len + 8);
                            LER_Printer.ReplyTimeout = 0;
                        }
                    }
                    LER_PC.Gcode_send_enable = false;

                    // Progress is taken from the stream position after the read, so the last
                    // packet reports 100.
                    float progress = 100f * LER_PC.Gcode_FS.Position / LER_PC.Gcode_FS.Length;
                    // BeginInvoke lets the data thread go on without waiting for the progress
                    // window. The lambda reads Gcode_FS.Position again when it runs on the UI
                    // thread.
                    MainWindow.MW.ProgressBar_Window.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MainWindow.MW.ProgressBar_Window.ProgressValue.Text = progress.ToString("0.0") + "%";
                        MainWindow.MW.ProgressBar_Window.Progress_Bar.Value = progress;
                        MainWindow.MW.ProgressBar_Window.send_file_speed.Text = file_transfer_speed.ToString() + "KB/s";
                        MainWindow.MW.ProgressBar_Window.file_progress.Text = (LER_PC.Gcode_FS.Position / 1024).ToString("0.0") + "KB / "+(LER_PC.Gcode_FS.Length/1024).ToString("0.0") + "KB";
                    }));
                }
            }
        }  /////////
        /// <summary>
        /// Sends the command at the read index only when the buffer is not empty and no earlier
        /// command is still waiting for its reply. The read index is not moved here;
        /// Gcode_ReplyParse or the M86 timeout path moves it once the reply has been handled.
        /// </summary>
        private static void Send_Command()
        {
            if ((LER_PC.send_buffer_rp != LER_PC.send_buffer_wp) && (LER_PC.send_enable == true))   //当发送缓冲区不为空，且允许发送
            {
                //发送命令
                LER_PC.Current_Gcode = LER_PC.send_buffer[LER_PC.send_buffer_rp];//读取指令消息
                // The head is the command word alone (for example "M20" from "<M20 S:>\r\n").
                // Gcode_ReplyParse switches on it to pick a reply parser.
                LER_PC.Current_GcodeHead = Get_CommanddHead(LER_PC.send_buffer[LER_PC.send_buffer_rp]);//读取指令头
                if (LER_PC.link_method == 0)  //无线连接方式
                {
                    try
                    {
                        Byte[] sendBytes = Encoding.GetEncoding("GBK").GetBytes(LER_PC.Current_Gcode);
                        LER_PC.UDP.Send(sendBytes, sendBytes.Length, LER_Printer.EndPoint);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "UDP Send Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        // send_enable is already true on this path. Returning leaves the command
                        // queued at rp, so the next loop of Process_Data tries it again.
                        LER_PC.send_enable = true;  //等待下次继续发送
                        return;
                    }
                }
                else if (LER_PC.link_method == 1)  //串口连接方式
                {
                    if (LER_PC.SerialPort.IsOpen == true)
                    {
                        LER_PC.SerialPort.Encoding = Encoding.GetEncoding("GBK");
                        LER_PC.SerialPort.Write(LER_PC.Current_Gcode);
                    }
                }

                // The counter adds characters, not encoded bytes.
                LER_PC.send_count += LER_PC.Current_Gcode.Length;                       //统计发送长度
                // Blocks later commands until the reply is parsed or the status timeout drops this
                // one.
                LER_PC.send_enable = false;
                LER_Printer.ReplyTimeout = 0;

                // Invoke blocks the data thread until the UI thread has shown the sent command in
                // the receive log.
                MainWindow.MW.Dispatcher.Invoke(() => {
                    MainWindow.MW.Send_Count_Window.Text = LER_PC.send_count.ToString(); //发送命令计数 
                    MainWindow.MW.Receive_TextBox.Text += LER_PC.Current_Gcode;
                });
            }
        }
        /// <summary>
        /// Chooses between the file stream and the command queue, one call per loop of
        /// Process_Data. Only Send_File takes the lock, because only it reads the stream that the
        /// watchdog may close.
        /// </summary>
        public static void Send_Data()
        {
            if(LER_PC.isSendingGcodeFile == true)
            {
                lock (File_Transfer_Lock) Send_File();
            }else
            {
                Send_Command();
            }           
        }
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 获取发送缓冲区命令数量
        /// <summary>
        /// 获取发送缓冲区命令数量
        /// </summary>
        /// <returns></returns>
        public static int Get_NumberOfCommand()
        {
            // Counts entries between rp and wp, including a command already sent and waiting for
            // its reply, since rp advances only after the reply. With a size of 8, wp=2 and rp=6
            // give 2-6+8 = 4.
            if (LER_PC.send_buffer_wp >= LER_PC.send_buffer_rp)
            {
                return (LER_PC.send_buffer_wp - LER_PC.send_buffer_rp);
            }
            else
            {
                return ((LER_PC.send_buffer_wp - LER_PC.send_buffer_rp) + LER_PC.send_buffer_size);
            }
        }

        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 处理接收到的数据
        #region 刷新 3D  打印机 工作状态
        /// <summary>
        /// 刷新 3D  打印机 工作状态
        /// </summary>
        private static void Update_PrinterStatus()
        {
            // Maps the status code read from the M86 "S:" field to the printing group box header.
            // Codes 3 and 4 also switch the pause button caption, and any code not listed leaves
            // the UI unchanged.
            switch (LER_Printer.status)
            {
                default:
                    break;
                case 1://hotend heating
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Printing_GroupBox.Header = "Hotend Heating";
                    });
                    break;
                case 2://hotbed heating
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Printing_GroupBox.Header = "Hotbed Heating";
                    });
                    break;
                case 3://printing
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Pause_Continue_Printing_Button.Content = "Pause";
                        MainWindow.MW.Printing_GroupBox.Header = "Printing";
                    });
                    break;
                case 4://pause
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Printing_GroupBox.Header = "Paused";
                        MainWindow.MW.Pause_Continue_Printing_Button.Content = "Continue";
                    });
                    break;
                case 5://printer homing
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Printing_GroupBox.Header = "Homing";
                    });
                    break;
                case 6://Pausing
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Printing_GroupBox.Header = "Pausing";
                    });
                    break;
                case 7://Resumeing
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Printing_GroupBox.Header = "Resumeing";
                    });
                    break;
                case 10://printing complete
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Printing_GroupBox.Header = "Complete";
                    });
                    break;
            }
        }
        #endregion
        #region 解析传输Gcode文件回复信息
        /// <summary>
        /// Shared end of a transfer for success, for failure, and for the watchdog timeout. The
        /// speed timer is stopped and released before the file stream is closed, because its
        /// callback reads Gcode_FS.Position. send_enable is set again so that queued commands resume.
        /// </summary>
        private static void File_TransferEnd()
        {
            Transfer_speed_timer.Dispose();
            MainWindow.MW.ProgressBar_Window.Dispatcher.Invoke(() =>
            {
                MainWindow.MW.ProgressBar_Window.Close();
            });
            if (LER_PC.link_method == 1)  //串口连接方式
            {
                // Returns to 115200, the rate Link_Test opens the port at, because a successful
                // M828 may have switched the port to a faster rate.
                LER_PC.SerialPort.BaudRate = 115200;
            }
            LER_PC.isSendingGcodeFile = false;
            LER_PC.Gcode_send_enable = false;
            LER_PC.Gcode_File_send_cancel = false;
            // The stream is closed only here and in Reset_Connect. The watchdog path calls this
            // method while holding File_Transfer_Lock.
            LER_PC.Gcode_FS.Close();
            LER_PC.Gcode_File_Count = 0;
            LER_PC.Gcode_File_Progress = 0;

            LER_PC.Gcode_File_Path = "";

            LER_PC.send_enable = true;//允许发送其他命令
            MainWindow.MW.Dispatcher.Invoke(() =>
            {
                MainWindow.MW.Gcode_File_Path_Window.Text = "";
                MainWindow.MW.Gcode_File_Size_Window.Text = "";
            });
        }
        /// <summary>
        /// Handles each complete reply while a file is being sent. The three messages that end the
        /// transfer are tested before "N ", so a final message that also contains "N " still ends
        /// the transfer.
        /// </summary>
        private static void FileTransfer_ReplyParse(string reply_str)
        {
            // While the cancel flag is set, M829 goes out directly on every reply, bypassing the
            // queue. The flag is cleared only in File_TransferEnd and Reset_Connect.
            if (LER_PC.Gcode_File_send_cancel == true)
            {
                Send_string("M829\r\n");
            }

            // File_TransferEnd runs first, so send_enable is already true when the follow-up
            // commands below are queued.
            if (reply_str.Contains("echo:File transfer completed"))//文件发送完成
            {
                File_TransferEnd();

                MainWindow.MW.Dispatcher.Invoke(() =>
                {
                    // The box is shown only when auto-printing is checked, because && stops at the
                    // checkbox test. It runs inside Invoke, so the data thread waits until the
                    // user closes it.
                    if ((MainWindow.MW.AutoPrintingAfterSend_CheckBox.IsChecked == true) &&
                        (MessageBox.Show("Start printing the file: " + LER_PC.Gcode_File_Name, "Competed", MessageBoxButton.OK, MessageBoxImage.None) == MessageBoxResult.OK))
                    {
                        // If neither SD nor USB is checked, startstr stays empty and a bare line
                        // ending is queued.
                        string startstr = "";
                        if (MainWindow.MW.SD_Check_Button.IsChecked == true)
                        {
                            // The S: or U: prefix selects the storage that the print command
                            // refers to, matching the storage the file was sent to.
                            startstr = "<M32 S:" + LER_PC.Gcode_File_Name + ">";
                        }
                        else if (MainWindow.MW.USB_Disk_Check_Button.IsChecked == true)
                        {
                            startstr = "<M32 U:" + LER_PC.Gcode_File_Name + ">";
                        }
                        Function.Push_Command_Send_Buffer(startstr);//start printing
                    }
                    else
                    {
                        if (MainWindow.MW.SD_Check_Button.IsChecked == true)
                        {
                            // Without auto-printing, the file list of the selected storage is
                            // requested again so it shows the new file.
                            Function.Push_Command_Send_Buffer("<M20 S:>");
                        }
                        else if (MainWindow.MW.USB_Disk_Check_Button.IsChecked == true)
                        {
                            Function.Push_Command_Send_Buffer("<M20 U:>");
                        }
                        MessageBox.Show("The Gcode file transfer completed !", "Competed", MessageBoxButton.OK, MessageBoxImage.None);
                    }
                });
            }
            else if (reply_str.Contains("echo:File transfer over"))//文件发送失败
            {
                File_TransferEnd();
                // This message box runs on the data thread, which waits until it is closed.
                MessageBox.Show("The Gcode file transfer over !", "Over", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                MainWindow.MW.Dispatcher.Invoke(() =>
                {
                    // A transfer that stops part way leaves a partial file, so a remove command
                    // for it is queued, followed by a new listing of the same storage.
                    string remove_head = "";
                    string list_head = "";
                    if (MainWindow.MW.SD_Check_Button.IsChecked == true)
                    {
                        remove_head = "M30 S:" + LER_PC.Gcode_File_Name;
                        list_head = "M20 S:";
                    }
                    else if (MainWindow.MW.USB_Disk_Check_Button.IsChecked == true)
                    {
                        remove_head = "M30 U:" + LER_PC.Gcode_File_Name;
                        list_head = "M20 U:";
                    }
                    Function.Push_Command_Send_Buffer(remove_head);//文件发送失败将半成品删除
                    Function.Push_Command_Send_Buffer(list_head);//获取list文件
                });
            }
            else if (reply_str.Contains("error:File transfer error!!"))//文件发送失败
            {
                File_TransferEnd();
                MessageBox.Show("The Gcode file transfer Error !", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                MainWindow.MW.Dispatcher.Invoke(() =>
                {
                    string list_head = "";
                    if (MainWindow.MW.SD_Check_Button.IsChecked == true)
                    {
                        list_head = "M20 S:";
                    }
                    else if (MainWindow.MW.USB_Disk_Check_Button.IsChecked == true)
                    {
                        list_head = "M20 U:";
                    }
                    // After an error, the command queued here is followed by a new listing of the
                    // selected storage.
                    Function.Push_Command_Send_Buffer("M21\r\n");//文磁盘初始化
                    Function.Push_Command_Send_Buffer(list_head);//获取list文件
                });
             }

            else if (reply_str.Contains("N "))     //Ask for the next packet of data
            {
                // The number after "N " names the packet the printer wants next. Send_File turns
                // it into a file offset, so the printer controls both pacing and resends.
                LER_PC.Gcode_File_Count = Convert.ToUInt32(Function.ParsingString(reply_str, "N "));
                LER_PC.Gcode_send_enable = true;
            }
        }

        #endregion
        #region 解析M86回复信息
        //用于计数printer发生的温度变化
        static int P0TargetTemperatureChangeCount = 0;
        static int P1TargetTemperatureChangeCount = 0;
        static int BEDTargetTemperatureChangeCount = 0;
        static int fan0ChangeCount = 0;
        static int fan1ChangeCount = 1;
        private static void M86_ReplyParse(string M86_reply_string)
        {
            string valuestr;
            // Starts from the local target, so a reply without "T0:" counts as no change and
            // resets the counter.
            double t_target_temperature_P0 = LER_Printer.target_temperature_P0;
            if (M86_reply_string.Contains("S:"))
            {
                // Read first so that Update_PrinterStatus, called at the end, sees the current
                // code.
                LER_Printer.status = Convert.ToInt16(Get_String_Value(M86_reply_string, "S:", out valuestr));
            }
            if (M86_reply_string.Contains("T0:"))
            {
                LER_Printer.current_temperature_P0 = Convert.ToDouble(Get_String_Value(M86_reply_string, "T0:", out valuestr));
                // The second lookup searches the remainder of the first, so "/" is found after the
                // T0 value. "T0:205.3/210.0" gives a current value of 205.3 and a target of 210.0.
                t_target_temperature_P0 = Convert.ToDouble(Get_String_Value(valuestr, "/", out valuestr));
            }
            // Any reply that matches the local value, or that arrives while the user is dragging
            // that slider, resets the counter to 0.
            if ((t_target_temperature_P0 != LER_Printer.target_temperature_P0) && (LER_PC.Move_Slider != 1))
            { P0TargetTemperatureChangeCount++; }
            else { P0TargetTemperatureChangeCount = 0; }

            double t_target_temperature_P1 = LER_Printer.target_temperature_P1;
            if (M86_reply_string.Contains("T1:"))
            {
                LER_Printer.current_temperature_P1 = Convert.ToDouble(Get_String_Value(M86_reply_string, "T1:", out valuestr));
                t_target_temperature_P1 = Convert.ToDouble(Get_String_Value(valuestr, "/", out valuestr));
            }
            if ((t_target_temperature_P1 != LER_Printer.target_temperature_P1) && (LER_PC.Move_Slider != 2))
            { P1TargetTemperatureChangeCount++; }
            else { P1TargetTemperatureChangeCount = 0; }

            double t_target_temperature_B = LER_Printer.target_temperature_B;
            if (M86_reply_string.Contains("B:"))
            {
                LER_Printer.current_temperature_B = Convert.ToDouble(Get_String_Value(M86_reply_string, "B:", out valuestr));
                t_target_temperature_B = Convert.ToDouble(Get_String_Value(valuestr, "/", out valuestr));
            }
            if ((t_target_temperature_B != LER_Printer.target_temperature_B) && (LER_PC.Move_Slider != 3))
            { BEDTargetTemperatureChangeCount++; }
            else { BEDTargetTemperatureChangeCount = 0; }

            double t_fan0 = LER_Printer.fan0;
            if (M86_reply_string.Contains("F0:"))
            {
                t_fan0 = Convert.ToDouble(Get_String_Value(M86_reply_string, "F0:", out valuestr));
            }
            if ((t_fan0 != LER_Printer.fan0) && (LER_PC.Move_Slider != 4))
            { fan0ChangeCount++; }
            else { fan0ChangeCount = 0; }
            double t_fan1 = LER_Printer.fan1;
            if (M86_reply_string.Contains("F1:"))
            {
                t_fan1 = Convert.ToDouble(Get_String_Value(M86_reply_string, "F1:", out valuestr));
            }
            if ((t_fan1 != LER_Printer.fan1) && (LER_PC.Move_Slider != 5))
            { fan1ChangeCount++; }
            else { fan1ChangeCount = 0; }

            if (M86_reply_string.Contains("A:"))
            {
                LER_Printer.active_extruder = Convert.ToByte(Get_String_Value(M86_reply_string, "A:", out valuestr));
            }

            if (M86_reply_string.Contains("H:"))
            {
                LER_Printer.active_hotend = Convert.ToByte(Get_String_Value(M86_reply_string, "H:", out valuestr));
            }

            // A non-zero "R:" value keeps a pending command from being dropped by the timeout
            // below.
            int RT = 0;
            if (M86_reply_string.Contains("R:"))
            {
                RT = Convert.ToInt16(Get_String_Value(M86_reply_string, "R:", out valuestr));
            }
            // All counters and target values are applied on the UI thread, together with the
            // sliders they drive.
            MainWindow.MW.Dispatcher.Invoke(() =>
            {
                // Each status reply that arrives while a command is pending adds to ReplyTimeout,
                // as does each one-second tick. Once it exceeds 5 and R is 0, the pending command
                // is dropped: its slot is cleared, rp moves on and sending is allowed again.
                if (LER_PC.send_enable == false)
                {
                    LER_Printer.ReplyTimeout++;
                    if ((LER_Printer.ReplyTimeout > 5) &&(RT==0))
                    {
                        LER_PC.send_enable = true;
                        LER_Printer.ReplyTimeout = 0;
                        LER_PC.send_buffer[LER_PC.send_buffer_rp] = "";
                        // The guard keeps rp from moving past wp when the buffer is already empty.
                        if (LER_PC.send_buffer_rp != LER_PC.send_buffer_wp)
                        {
                            LER_PC.send_buffer_rp = (LER_PC.send_buffer_rp + 1) % LER_PC.send_buffer_size;
                        }
                    }
                }
                else
                {
                    // With nothing pending, the counter restarts, so a later command gets the full
                    // allowance.
                    LER_Printer.ReplyTimeout = 0;
                }

                // The second consecutive differing reply adopts the printer's target and moves the
                // slider to it.
                if (P0TargetTemperatureChangeCount > 1)
                {
                    P0TargetTemperatureChangeCount = 0;
                    LER_Printer.target_temperature_P0 = t_target_temperature_P0;
                    MainWindow.MW.Hotend0_temperature_slider.Value = LER_Printer.target_temperature_P0;
                }
                if (P1TargetTemperatureChangeCount > 1)
                {
                    P1TargetTemperatureChangeCount = 0;
                    LER_Printer.target_temperature_P1 = t_target_temperature_P1;
                    MainWindow.MW.Hotend1_temperature_slider.Value = LER_Printer.target_temperature_P1;
                }
                if (BEDTargetTemperatureChangeCount > 1)
                {
                    BEDTargetTemperatureChangeCount = 0;
                    LER_Printer.target_temperature_B = t_target_temperature_B;
                    MainWindow.MW.Hotbed_temperature_slider.Value = LER_Printer.target_temperature_B;
                }
                // The temperature texts are refreshed on every status reply, whether or not a
                // target changed.
                MainWindow.MW.Hotend0_temperature_Window.Text = LER_Printer.current_temperature_P0.ToString() + "℃ / " + LER_Printer.target_temperature_P0.ToString() + "℃";
                MainWindow.MW.Hotend1_temperature_Window.Text = LER_Printer.current_temperature_P1.ToString() + "℃ / " + LER_Printer.target_temperature_P1.ToString() + "℃";
                MainWindow.MW.Hotbed_temperature_Window.Text = LER_Printer.current_temperature_B.ToString() + "℃ / " + LER_Printer.target_temperature_B.ToString() + "℃";

                if (fan0ChangeCount > 1)
                {
                    fan0ChangeCount = 0;
                    LER_Printer.fan0 = t_fan0;
                    MainWindow.MW.Fan0_slider.Value = LER_Printer.fan0;
                    MainWindow.MW.Fan0_Window.Text = LER_Printer.fan0.ToString() + "%";
                }
                if (fan1ChangeCount > 1)
                {
                    fan1ChangeCount = 0;
                    LER_Printer.fan1 = t_fan1;
                    MainWindow.MW.Fan1_slider.Value = LER_Printer.fan1;
                    MainWindow.MW.Fan1_Window.Text = LER_Printer.fan1.ToString() + "%";
                }
            });

            /////////////////////////////
            if (M86_reply_string.Contains("P:") && M86_reply_string.Contains("I:") && M86_reply_string.Contains("J:") && M86_reply_string.Contains("K:")&& M86_reply_string.Contains("Zt:")) //返回值中包含打印信息
            {
                LER_Printer.IsPrinting = true;
                LER_Printer.progress = Convert.ToDouble(Get_String_Value(M86_reply_string, "P:", out valuestr));
                LER_Printer.feedrate_multiplier = Convert.ToDouble(Get_String_Value(M86_reply_string, "I:", out valuestr));
                LER_Printer.extrude_multiply = Convert.ToDouble(Get_String_Value(M86_reply_string, "J:", out valuestr));
                LER_Printer.linear_advance = Convert.ToDouble(Get_String_Value(M86_reply_string, "K:", out valuestr));
                MainWindow.MW.Dispatcher.Invoke(() =>
                {
                    MainWindow.MW.Z_trim_Value.Text =Get_String_Value(M86_reply_string, "Zt:", out valuestr);
                    // While printing, the third tab is left if selected and then disabled. The
                    // idle branch and Reset_Connect enable it again.
                    if (MainWindow.MW.MainTabControl.SelectedIndex==2)
                    {
                        MainWindow.MW.MainTabControl.SelectedIndex = 1;
                    }
                    ItemCollection ic=MainWindow.MW.MainTabControl.Items;
                    if ((ic[2] as TabItem).IsEnabled == true)
                    {
                        (ic[2] as TabItem).IsEnabled = false;
                    }
                    if (MainWindow.MW.Printing_GroupBox.Visibility != Visibility.Visible) //打印 模式
                    {
                        MainWindow.MW.Movement_GroupBox.Visibility = Visibility.Collapsed;
                        MainWindow.MW.Printing_GroupBox.Visibility = Visibility.Visible;
                    }
                    MainWindow.MW.Print_ProgressValue.Text = LER_Printer.progress.ToString();
                    MainWindow.MW.Print_ProgressBar.Value = LER_Printer.progress;
                    // The file name is the text after "N:" up to the next space, so it is cut at
                    // the first space.
                    MainWindow.MW.PrintFileName_TextBlock.Text =": " + ParsingString(M86_reply_string, "N:");
                    // Codes 9, 10 and 11 mark a slider the user is dragging, whose value must not
                    // be overwritten. The sliders are capped at 200 while the text shows the full
                    // value.
                    if (LER_PC.Move_Slider != 9)
                    {
                        MainWindow.MW.Feedrate_Multiple_Value.Text = LER_Printer.feedrate_multiplier.ToString();
                        MainWindow.MW.Feedrate_Multiple_Slider.Value = ((LER_Printer.feedrate_multiplier > 200) ? 200 : LER_Printer.feedrate_multiplier);
                    }

                    if (LER_PC.Move_Slider != 10)
                    {
                        MainWindow.MW.Extrusion_Multiple_Value.Text = LER_Printer.extrude_multiply.ToString();
                        MainWindow.MW.Extrusion_Multiple_Slider.Value = ((LER_Printer.extrude_multiply > 200) ? 200 : LER_Printer.extrude_multiply);
                    }
                    if (LER_PC.Move_Slider != 11)
                    {
                        MainWindow.MW.Linear_Advance_Value.Text = Convert.ToString(LER_Printer.linear_advance);
                        MainWindow.MW.Linear_Advance_Slider.Value = LER_Printer.linear_advance;
                    }

                    // A "D:" value of 1 checks the power auto-off box, and any other value clears
                    // it.
                    MainWindow.MW.Power_Auto_Off_Check.IsChecked = Convert.ToDouble(Get_String_Value(M86_reply_string, "D:", out valuestr)) == 1;
                });
            }
            else if (M86_reply_string.Contains("X:") && M86_reply_string.Contains("Y:") && M86_reply_string.Contains("Z:") && M86_reply_string.Contains("E:"))//返回值中不包 含打印信息
            {
                LER_Printer.IsPrinting = false;
                MainWindow.MW.Dispatcher.Invoke(() =>
                {
                    ItemCollection ic = MainWindow.MW.MainTabControl.Items;

                    if ((ic[2] as TabItem).IsEnabled == false)
                    {
                        (ic[2] as TabItem).IsEnabled = true;
                    }
                    if (MainWindow.MW.Movement_GroupBox.Visibility != Visibility.Visible)  //命令模式
                    {
                        MainWindow.MW.Movement_GroupBox.Visibility = Visibility.Visible;
                        MainWindow.MW.Printing_GroupBox.Visibility = Visibility.Collapsed;
                    }
                    // Coordinates are shown as the raw number text with "mm" appended, without
                    // conversion.
                    MainWindow.MW.X_axis_coordinate_window.Text = Get_String_Value(M86_reply_string, "X:", out valuestr) + "mm";
                    MainWindow.MW.Y_axis_coordinate_window.Text = Get_String_Value(M86_reply_string, "Y:", out valuestr) + "mm";
                    MainWindow.MW.Z_axis_coordinate_window.Text = Get_String_Value(M86_reply_string, "Z:", out valuestr) + "mm";

                    // Only an index of 0 or 1 shows an icon. Any other value hides both icons of
                    // that pair.
                    MainWindow.MW.LA_icon.Visibility = ((LER_Printer.active_extruder == 0) ? Visibility.Visible : Visibility.Collapsed);
                    MainWindow.MW.RA_icon.Visibility = ((LER_Printer.active_extruder == 1) ? Visibility.Visible : Visibility.Collapsed);

                    MainWindow.MW.hotend0_icon.Visibility = ((LER_Printer.active_hotend == 0) ? Visibility.Visible : Visibility.Collapsed);
                    MainWindow.MW.hotend1_icon.Visibility = ((LER_Printer.active_hotend == 1) ? Visibility.Visible : Visibility.Collapsed);
                });
            }
            // Runs after either branch, using the status code read at the top.
            Update_PrinterStatus();
        }
        #endregion
        #region 解析Gcode回复信息
        /// <summary>
        /// Strips CR, LF and angle brackets, trims, and keeps the first space-separated word. For
        /// example, "&lt;M20 S:&gt;\r\n" gives "M20 S:" and then "M20".
        /// </summary>
        private static string Get_CommanddHead(string command)
        {
            string com = command;

            if (com.Contains("\r"))
            {
                com = com.Replace("\r", "");
            }
            if (com.Contains("\n"))
            {
                com = com.Replace("\n", "");
            }
            if (com.Contains("<"))
            {
                com = com.Replace("<", "");
            }
            if (com.Contains(">"))
            {
                com = com.Replace(">", "");
            }
            com = com.Trim();//去除两端可能会存在的空格
            if (com.IndexOf(" ") >= 0)
            {
                com = com.Split(' ')[0];
            }

            return com;
        }
        /// <summary>
        /// Gcode 返回信息解析
        /// </summary>
        /// <param name="Gcode_reply_string"></param>
        private static void Gcode_ReplyParse(string Gcode_reply_string)
        {
            string valuestr;

            // A line break is added to the receive log before the reply is handled.
            MainWindow.MW.Receive_TextBox.Dispatcher.Invoke(() =>
            {
                MainWindow.MW.Receive_TextBox.Text += "\r\n";
            });

            // With no command pending, the reply is ignored and nothing in the queue is released.
            if (LER_PC.Current_Gcode==null)
            {
                return;
            }
            if(LER_PC.Current_Gcode == "")
            {
                return;
            }

            // Only M828, M114 and M20 replies are parsed. Any other reply just releases the
            // pending command below.
            switch (LER_PC.Current_GcodeHead)
            {
                case "M828":
                    // The transfer starts only on this confirmation. isSendingGcodeFile now routes
                    // Send_Data to Send_File and Parse_data to FileTransfer_ReplyParse.
                    // Gcode_File_Count is not set here; File_TransferEnd and Reset_Connect leave
                    // it at 0.
                    if (Gcode_reply_string.Contains("echo: The file was created successfully"))//判断是否允许传送文件
                    {
                        LER_PC.Gcode_FS = new FileStream(LER_PC.Gcode_File_Path, FileMode.Open);
                        LER_PC.Gcode_send_enable = true;
                        LER_PC.isSendingGcodeFile = true;
                        LER_PC.Gcode_File_send_cancel = false;
                        LER_Printer.ReplyTimeout = 0;
                        // On serial, the port switches to the rate the printer reports after
                        // "ESP-$13 ", or to 921600 if it reports none. File_TransferEnd switches
                        // it back.
                        if ((LER_PC.link_method == 1) && (LER_PC.SerialPort.IsOpen == true))  //串口连接方式
                        {
                            if (Gcode_reply_string.Contains("ESP-$13 "))
                            {
                                LER_PC.SerialPort.BaudRate = Convert.ToInt32(Get_String_Value(Gcode_reply_string, "ESP-$13 ", out valuestr));//set the backup port
                            }
                            else
                            {
                                LER_PC.SerialPort.BaudRate = 921600;
                            }
                        }

                        // BeginInvoke is needed because ShowDialog blocks until the window closes.
                        // The data thread must keep running to send packets, and File_TransferEnd
                        // closes the window.
                        MainWindow.MW.ProgressBar_Window.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MainWindow.MW.ProgressBar_Window.Progress_Bar.Maximum = 100;
                            MainWindow.MW.ProgressBar_Window.Progress_Bar.Value = 0;
                            MainWindow.MW.ProgressBar_Window.ProgressValue.Text = "0.0%";
                            MainWindow.MW.ProgressBar_Window.send_file_speed.Text = "0.0KB/s";
                            MainWindow.MW.ProgressBar_Window.send_file_name.Text =":"+ LER_PC.Gcode_File_Name;
                            MainWindow.MW.ProgressBar_Window.ShowDialog();
                        }));

                        prev_file_position = 0;             //计算传输速度
                        // Fires every 1000 ms on a thread-pool thread until disposed.
                        Transfer_speed_timer = new System.Timers.Timer(1000);
                        Transfer_speed_timer.Elapsed += new System.Timers.ElapsedEventHandler(Calculation_FileTransferSpeed);//到达时间的时候执行事件；
                        Transfer_speed_timer.AutoReset = true;//设置是执行一次（false）还是一直执行(true)；
                        Transfer_speed_timer.Start();
                    }
                    else
                    {
                        // On refusal, the printer's reply is shown and the M828 slot is released
                        // like any other command.
                        MessageBox.Show(Gcode_reply_string, "error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    break;
                case "M114"://read cooridinate
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        // The keys have no colon. Get_String_Value skips the non-numeric
                        // characters after the first X, Y or Z, so "X:10.00" yields "10.00".
                        MainWindow.MW.X_axis_coordinate_window.Text = Get_String_Value(Gcode_reply_string, "X", out valuestr) + "mm";
                        MainWindow.MW.Y_axis_coordinate_window.Text = Get_String_Value(Gcode_reply_string, "Y", out valuestr) + "mm";
                        MainWindow.MW.Z_axis_coordinate_window.Text = Get_String_Value(Gcode_reply_string, "Z", out valuestr) + "mm";
                    });
                    break;
                case "M20": //获取文件目录
                    // The sent command, not the reply, tells whether this listing is for the SD
                    // card or the USB disk.
                    if (LER_PC.Current_Gcode.Contains("S:"))
                    {
                        // The Clear call is queued before the Add calls. Dispatcher operations of
                        // equal priority run in the order they were queued, so the old list is
                        // cleared first.
                        MainWindow.MW.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MainWindow.MW.SD_Directory_Window.Items.Clear();
                        }));
                        // A "no storage" reply marks that storage in red and unchecks it.
                        // Otherwise it is marked blue and selected, and the other storage is
                        // unchecked.
                        if (Gcode_reply_string.IndexOf(("echo: NO storage device\r\n")) >= 0)
                        {
                            MainWindow.MW.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MainWindow.MW.SD_Card_Frame.BorderBrush = new SolidColorBrush(Colors.Red);
                                MainWindow.MW.SD_Check_Button.IsChecked = false;
                            }));
                        }
                        else
                        {
                            MainWindow.MW.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MainWindow.MW.SD_Card_Frame.BorderBrush = new SolidColorBrush(Colors.Blue);
                                MainWindow.MW.SD_Check_Button.IsChecked = true;
                                MainWindow.MW.USB_Disk_Check_Button.IsChecked = false;
                            }));

                            int list_begin;
                            int list_end;
                            list_begin = Gcode_reply_string.IndexOf(("Begin file list\r\n"));
                            list_end = Gcode_reply_string.IndexOf(("End file list\r\n"));
                            // Only the text between "Begin file list\r\n" and "End file list\r\n"
                            // is kept, then split into one entry per line. Without both markers,
                            // nothing is listed.
                            if (list_begin >= 0 && list_end >= 0)
                            {
                                Gcode_reply_string = Gcode_reply_string.Remove(list_end);//去除 End file list 及后面的数据
                                Gcode_reply_string = Gcode_reply_string.Substring(list_begin + ("Begin file list\r\n").Length);//去除Begin file list 之前的数据
                                string[] str_arr = Gcode_reply_string.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                                for (int i = 0; i < str_arr.Length; i++)
                                {
                                    // fname is declared inside the loop, so each queued lambda
                                    // captures its own name instead of the shared index.
                                    string fname = str_arr[i];
                                    MainWindow.MW.SD_Directory_Window.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        MainWindow.MW.SD_Directory_Window.Items.Add(fname);
                                    }));
                                }
                            }
                        }
                    }
                    else if (LER_PC.Current_Gcode.Contains("U:"))
                    {
                        MainWindow.MW.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MainWindow.MW.USB_Disk_Directory_Window.Items.Clear();
                        }));
                        if (Gcode_reply_string.IndexOf(("echo: NO storage device\r\n")) >= 0)
                        {
                            MainWindow.MW.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MainWindow.MW.USB_Disk_Frame.BorderBrush = new SolidColorBrush(Colors.Red);
                                MainWindow.MW.USB_Disk_Check_Button.IsChecked = false;
                            }));
                        }
                        else
                        {
                            MainWindow.MW.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MainWindow.MW.USB_Disk_Frame.BorderBrush = new SolidColorBrush(Colors.Blue);
                                MainWindow.MW.USB_Disk_Check_Button.IsChecked = true;
                                MainWindow.MW.SD_Check_Button.IsChecked = false;
                            }));

                            int list_begin;
                            int list_end;
                            list_begin = Gcode_reply_string.IndexOf(("Begin file list\r\n"));
                            list_end = Gcode_reply_string.IndexOf(("End file list\r\n"));
                            if (list_begin >= 0 && list_end >= 0)
                            {
                                Gcode_reply_string = Gcode_reply_string.Remove(list_end);//去除 End file list 及后面的数据
                                Gcode_reply_string = Gcode_reply_string.Substring(list_begin + ("Begin file list\r\n").Length);//去除Begin file list 之前的数据
                                string[] str_arr = Gcode_reply_string.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                                for (int i = 0; i < str_arr.Length; i++)
                                {
                                    string fname = str_arr[i];
                                    MainWindow.MW.USB_Disk_Directory_Window.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        MainWindow.MW.USB_Disk_Directory_Window.Items.Add(fname);
                                    }));
                                }
                            }
                        }
                    }
                    break;
            }
            // Releases the command whose reply was just handled: it clears the current command and
            // its slot, allows the next send and advances rp.
            LER_PC.Current_Gcode = "";
            LER_PC.Current_GcodeHead = "";


            LER_PC.send_buffer[LER_PC.send_buffer_rp] = "";//清零已经发送完成的 Gcode
            LER_PC.send_enable = true;//允许发送其他Gcode命令
            // The guard keeps rp from moving past wp when the buffer is already empty.
            if (LER_PC.send_buffer_rp != LER_PC.send_buffer_wp)
            {
                LER_PC.send_buffer_rp = (LER_PC.send_buffer_rp + 1) % LER_PC.send_buffer_size;//待发送Gcode
            }

        }
        #endregion
        #region 1S 超时处理函数
        /// <summary>
        /// Held by the data thread while Send_File reads a packet from Gcode_FS, and by the
        /// watchdog below while it ends the transfer and closes the stream.
        /// </summary>
        static readonly object File_Transfer_Lock = new object();
        /// <summary>
        /// Called from the timer's own callback once the link is down, and again by Process_Data
        /// after its loop ends.
        /// </summary>
        public static void Stop_OneSecond_Timer()
        {
            LER_PC.one_second_timer.Dispose();
        }
        public static void Start_OneSecond_Timer()//启动 1Hz 时钟
        {
            // The first tick comes after 500 ms and the next ones every 1000 ms, each on a
            // thread-pool thread.
            LER_PC.one_second_timer = new System.Threading.Timer(new TimerCallback(OneSecond_Timer), null, 500, 1000);
        }
        public static void OneSecond_Timer(object state)
        {
            // The timer stops itself on the first tick after connect_status goes false.
            if (LER_Printer.connect_status == false)
            {
                Stop_OneSecond_Timer();
                return;
            }

            if(LER_PC.isSendingGcodeFile==true)
            {
                // No packet sent for more than 3 ticks (about 3 s) ends the transfer as failed. The
                // lock keeps the stream open while the data thread is reading a packet from it.
                if (LER_Printer.ReplyTimeout > 3)
                {
                    lock (File_Transfer_Lock) File_TransferEnd();
                    MessageBox.Show("Gcode file transfer failed !\r\nCommunication is unstable !", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                //发送 M86 查找打印机当前打印状态
                int send = Function.Send_string("M86\r\n");
                if(send>=0)
                {
                    LER_PC.send_count += send;
                    MainWindow.MW.Dispatcher.BeginInvoke(new Action(() => {
                        MainWindow.MW.Send_Count_Window.Text = LER_PC.send_count.ToString(); //发送命令计数 
                    }));
                }
            }
            // Every tick adds one. Send_File and Send_Command reset the counter when they send,
            // and M86_ReplyParse also adds to it while a command is pending.
            LER_Printer.ReplyTimeout++;
        }

        #endregion
        #region 接收数据
        /// <summary>
        /// Accumulates received text for the log display only, separate from receive_buffer, which
        /// Parse_data consumes.
        /// </summary>
        static string showstr = "";
        private static void Receive_data()
        {
            string receive_string = "";

            //字符串模式必须保证字符串的连续性
            if (LER_PC.link_method == 0)  //无线连接方式
            {
                // Checking Available first keeps UdpClient.Receive from blocking the data loop.
                // Receive also overwrites EndPoint with the sender's address.
                if ((LER_Printer.connect_status == true) && (LER_PC.UDP.Available != 0))
                {
                    try
                    {
                        receive_string = Encoding.GetEncoding("GBK").GetString(LER_PC.UDP.Receive(ref LER_Printer.EndPoint));//读取数据
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Talnevel UDP Receive Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            else if (LER_PC.link_method == 1)  //串口连接方式
            {
                if ((LER_Printer.connect_status == true) && (LER_PC.SerialPort.IsOpen == true) && LER_PC.SerialPort.BytesToRead > 0)
                {
                    receive_string = LER_PC.SerialPort.ReadExisting();
                }
            }

            // Received text is appended without parsing. Parse_data later cuts complete replies
            // from this buffer.
            LER_PC.receive_buffer += receive_string;        //接收缓冲区,保存至到数据接收缓冲区

            #region 添加到 Receive_TextBox 中
            showstr += receive_string;
            // When a status block starts before the first "ok\r\n", that block through the ok is
            // removed from the display and the rest is shown. When the block starts after the ok,
            // text up to the ok is shown and the remainder is kept. With no status block, all of
            // the text is shown.
            int ok = showstr.IndexOf("ok\r\n");
            if (ok >= 0)
            {
                int status_index = showstr.IndexOf("echo:>:<");
                String tempstr = showstr;
                if (status_index >= 0)
                {
                    if (status_index < ok)
                    {
                        tempstr = showstr.Remove(status_index, ok - status_index + ("ok\r\n").Length);
                        showstr = "";
                    }
                    else
                    {
                        tempstr = showstr.Substring(0, ok + ("ok\r\n").Length);
                        showstr = showstr.Remove(0, ok + ("ok\r\n").Length);
                    }
                }
                else
                {
                    tempstr = showstr;
                    showstr = "";
                }
                // The log is not updated during a file transfer.
                if (LER_PC.isSendingGcodeFile == false)
                {
                    MainWindow.MW.Receive_Count_Window.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Receive_TextBox.Text +=tempstr;
                    });
                }
            }
            #endregion

        }
        public static void Parse_data()
        {
            string Reply = "";
            // A reply is complete only once "ok\r\n" has arrived. Partial text stays in the buffer
            // until the next loop.
            int index = LER_PC.receive_buffer.IndexOf("ok\r\n");//打印机返回的字符串必须以 ok\r\n 结束,因此判断是否接收完数据
            if (index >= 0)
            {
                try
                {
                    // The reply starts at the status marker if that marker lies before the first
                    // "ok\r\n", otherwise at the start of the buffer. For example, "X:1
                    // ok\r\necho:>:<..." gives next=0 and the reply "X:1 ok\r\n".
                    int next = LER_PC.receive_buffer.IndexOf("echo:>:<");
                    if (next < 0 || next > index)
                    {
                        next = 0;
                    }
                    Reply = LER_PC.receive_buffer.Substring(next, index - next + ("ok\r\n").Length);
                    if (string.IsNullOrEmpty(LER_PC.Current_Gcode))
                    {
                        next = 0;
                    }
                    LER_PC.receive_buffer = LER_PC.receive_buffer.Remove(next, index - next + ("ok\r\n").Length);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Receive Buffer Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Reply = "";
                }
                // The counter adds the characters of each parsed reply.
                LER_PC.receive_count += Reply.Length;

                MainWindow.MW.Receive_Count_Window.Dispatcher.Invoke(() =>
                {
                    MainWindow.MW.Receive_Count_Window.Text = LER_PC.receive_count.ToString();             //接收命令计数 
                });
                //从接收缓冲区解析数据
                if (LER_PC.isSendingGcodeFile == true)
                {
                    FileTransfer_ReplyParse(Reply);
                }
                else
                {
                    // Replies with the status marker go to the status parser, and every other
                    // reply is treated as the answer to the pending command.
                    if (Reply.Contains("echo:>:<"))
                    {
                        M86_ReplyParse(Reply);
                    }
                    else
                    {
                        Gcode_ReplyParse(Reply);
               
                    }
                }
            }
        }
        #endregion
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 初始化发送、接收缓冲区，放在只在连接时执行
        /// <summary>
        /// 发送、接收缓冲区初始化
        /// </summary>
        public static void Process_Data_Init()
        {
            // Empties the send ring and the receive buffer and allows sending, so nothing from an
            // earlier session is replayed.
            LER_PC.send_buffer_wp = 0;
            LER_PC.send_buffer_rp = 0;
            Array.Clear(LER_PC.send_buffer, 0, LER_PC.send_buffer.Length);
            LER_PC.receive_buffer = ("");
            LER_PC.send_enable = true;
            LER_PC.isSendingGcodeFile = false;

            MainWindow.MW.Dispatcher.Invoke(() =>
            {
                MainWindow.MW.Receive_TextBox.Text += "\r\n***************************** Connected successfully *****************************\r\n";
            });
        }
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 数据处理线程
        /// <summary>
        /// 数据处理线程
        /// </summary>
        private static void Process_Data()
        {
            // Runs on the background task until connect_status goes false, then stops the timer
            // and resets the connection state.
            int loop_count = 0;
            Process_Data_Init();
            Start_OneSecond_Timer();
            while (LER_Printer.connect_status == true)
            {
                Send_Data();
                // Invoke blocks each pass until the UI thread has shown the queue count and the
                // head of the pending command.
                MainWindow.MW.Dispatcher.Invoke(() =>
                {
                    MainWindow.MW.NumberOfCommand_Window.Text = Get_NumberOfCommand().ToString() + (Get_NumberOfCommand() == 0 ? "" : " ( " + LER_PC.Current_GcodeHead + " )");//当前发送缓冲区字符数量
                });
                Receive_data();
                Parse_data();
                loop_count++;
                // Every 21 passes the loop sleeps 1 ms, so it mostly spins at full speed.
                if (loop_count > 20)
                {
                    loop_count = 0;
                    Thread.Sleep(1);
                }
            }
            Stop_OneSecond_Timer();

            Reset_Connect();
        }



        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 查找可用 3D  打印机 端口
        /// <summary>
        /// 查找可用打印机端口
        /// </summary>
        public static void Search_3Dprinter_Port()
        {
            MainWindow.MW.Dispatcher.Invoke(() =>
            {
                MainWindow.MW.ConnectOrDisconnect_Button.IsEnabled = false;
                MainWindow.MW.PortRefreshButton.IsEnabled = false;
            });
            if (LER_PC.link_method == 0)  //无线连接方式
            {
                // The PC listens on 1208 and printers are addressed on 8686. The search command
                // carries the PC's four IPv4 octets and its port, so printers can reply to this
                // PC.
                LER_PC.IP_Port = "1208";
                LER_Printer.IP_Port = "8686";
                // LER_PC.IP must already be an IPv4 address with four dot-separated parts.
                string[] ip_group = LER_PC.IP.Split('.');
                string search_command = "<M888 A" +
                    ip_group[0] + " B" + ip_group[1] + " C" + ip_group[2] + " D" + ip_group[3] +
                    " P" + LER_PC.IP_Port + ">\r\n";//添加IP和端口号
                Byte[] sendBytes = Encoding.GetEncoding("GBK").GetBytes(search_command);
                IPEndPoint clientIpe = new IPEndPoint(IPAddress.Any, Convert.ToInt16(LER_Printer.IP_Port));
                string temp = "";
                LER_PC.UDP.EnableBroadcast = true;
                // Stale datagrams are drained first, so only replies to this search are collected.
                while (LER_PC.UDP.Available != 0)           //清空接收缓冲区数据
                {
                    try
                    {
                        Encoding.GetEncoding("GBK").GetString(LER_PC.UDP.Receive(ref clientIpe));//读取数据
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                try
                {
                    // The command goes to the limited broadcast address on the printer port, so
                    // every printer on the local segment receives it.
                    LER_PC.UDP.Send(sendBytes, sendBytes.Length, new IPEndPoint(IPAddress.Broadcast, Convert.ToInt16(LER_Printer.IP_Port)));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                MainWindow.MW.Dispatcher.Invoke(() =>
                {
                    MainWindow.MW.Receive_TextBox.Text += "Searching for Talnevel 3D printer on the network";
                });
                IPEndPoint searchIpe = new IPEndPoint(IPAddress.Any, Convert.ToInt16(LER_Printer.IP_Port));
                // After 200 ms the socket is polled four times, 500 ms apart, with a beep each
                // time, for about 2.2 s in all. At most one datagram is read per poll.
                Thread.Sleep(200);
                for (uint loop = 0; loop < 4; loop++) //收到数据时间4s --- 2s 找不到
                {
                    Console.Beep();

                    if (LER_PC.UDP.Available != 0)
                    {
                        string receive_str = "";
                        try
                        {
                            receive_str = Encoding.GetEncoding("GBK").GetString(LER_PC.UDP.Receive(ref searchIpe));//读取数据
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        temp += receive_str;
                    }
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Receive_TextBox.Text += " .";
                    });
                    Thread.Sleep(500);
                }
                MainWindow.MW.Dispatcher.Invoke(() =>
                {
                    MainWindow.MW.Receive_TextBox.Text += "\r\n";
                });
                LER_PC.UDP.EnableBroadcast = false;

                // The collected text is split on "ok\r\n", and each piece containing "IP " adds
                // the address that follows it, up to the next space.
                if (temp.Contains("ok\r\n"))  //找到了设备
                {
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Printer_IP_ComboBox.Items.Clear();
                    });
                    uint pr_num = 0;
                    string[] sArray = Regex.Split(temp, "ok\r\n", RegexOptions.IgnoreCase);
                    foreach (string substr in sArray)
                    {
                        if ((substr != "") && substr.Contains("IP "))
                        {
                            pr_num++;
                            MainWindow.MW.Dispatcher.Invoke(() =>
                            {
                                MainWindow.MW.Printer_IP_ComboBox.Items.Add(Function.ParsingString(substr, "IP "));
                            });
                        }
                    }
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Printer_IP_ComboBox.SelectedIndex = 0;
                        MainWindow.MW.Printer_Port_value_TextBlock.Text = LER_Printer.IP_Port;
                        MainWindow.MW.Receive_TextBox.Text += "Found a total of " + pr_num.ToString() + " available Talnevel 3D printers in the current network !!\r\n";
                    });
                }
                else//无可用打印机
                {
                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Receive_TextBox.Text += "No available Talnevel 3D printer found on the current network !!\r\n";
                    });
                }
            }
            else if (LER_PC.link_method == 1)  //串口连接方式
            {
                // In serial mode, every non-empty port name is added to the same combo box, which
                // then lists ports instead of addresses.
                foreach (string com in System.IO.Ports.SerialPort.GetPortNames())
                {
                    if (com != "")
                    {
                        MainWindow.MW.Dispatcher.Invoke(() =>
                        {
                            MainWindow.MW.Printer_IP_ComboBox.Items.Add(com);
                        });
                    }
                }
                MainWindow.MW.Dispatcher.Invoke(() =>
                {
                    MainWindow.MW.Printer_IP_ComboBox.SelectedIndex = 0;
                    MainWindow.MW.Printer_Port_value_TextBlock.Text = LER_Printer.IP_Port;
                });
            }
            MainWindow.MW.Dispatcher.Invoke(() =>
            {
                MainWindow.MW.ConnectOrDisconnect_Button.IsEnabled = true;
                MainWindow.MW.PortRefreshButton.IsEnabled = true;
            });
        }
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 连接 打印机
        /// <summary>
        /// 连接 3D 打印机
        /// </summary>
        public static void Connect_3Dprinter()
        {
            // The UI thread reads the selected address or port name here, while the link test
            // below runs on the calling thread.
            MainWindow.MW.Dispatcher.Invoke(() =>
            {
                MainWindow.MW.WiFiLink_RadioButton.IsEnabled = false;
                MainWindow.MW.SerialPortLink_RadioButton.IsEnabled = false;
                MainWindow.MW.PortRefreshButton.IsEnabled = false;
                MainWindow.MW.Printer_IP_ComboBox.IsEnabled = false;
                if (LER_PC.link_method == 0)
                {
                    try
                    {
                        LER_PC.IP = GetPC_IP();
                        LER_PC.IP_Port = ("1208");
                    }
                    catch
                    {
                        MessageBox.Show("Failed to get computer IP address", "Attention");
                        LER_PC.IP = ("---.---.---.---");
                        LER_PC.IP_Port = ("-----");
                        return;
                    }
                    MainWindow.MW.PC_IP_TextBlock.Text = LER_PC.IP;  //本地IP地址
                    MainWindow.MW.PC_Port_TextBlock.Text = LER_PC.IP_Port;  //本地端口号

                    // The printer port is fixed at 8686, and the address comes from the combo box
                    // selection. If nothing is selected, the placeholder stays and Link_Test fails
                    // when it parses it.
                    LER_Printer.IP = ("---.---.---.---");//重置
                    LER_Printer.IP_Port = ("8686");
                    if (MainWindow.MW.Printer_IP_ComboBox.SelectedIndex >= 0)
                    {
                        LER_Printer.IP = MainWindow.MW.Printer_IP_ComboBox.SelectedItem.ToString();
                    }
                }
                else if (LER_PC.link_method == 1)
                {
                    LER_Printer.SerialPort = ("");//重置
                    if (MainWindow.MW.Printer_IP_ComboBox.SelectedIndex >= 0)
                    {
                        LER_Printer.SerialPort = MainWindow.MW.Printer_IP_ComboBox.SelectedItem.ToString();
                    }
                }
            });
            MainWindow.MW.Dispatcher.Invoke(() =>
            {
                MainWindow.MW.ConnectOrDisconnect_Button.IsEnabled = false;
            });
            
            // Link_Test blocks for up to about 2 s while it waits for the firmware reply.
            if (Link_Test() == true)    //连接测试
            {
                // Must be set before the task starts, because Process_Data loops only while it is
                // true.
                LER_Printer.connect_status = true;
                MainWindow.MW.Dispatcher.Invoke(() =>
                {
                    MainWindow.MW.Link_GroupBox.BorderBrush = new SolidColorBrush(Colors.Green);
                    MainWindow.MW.ConnectOrDisconnect_Button.Content = "Disconnect";
                });
                try
                {
                    // The data loop runs as a task on a pool thread, marked as background so it
                    // does not keep the process alive, and raised to highest priority.
                    Task.Factory.StartNew(new Action(() => //开启并行任务处理数据
                    {
                        Thread.CurrentThread.IsBackground = true;
                        Thread.CurrentThread.Priority = ThreadPriority.Highest;//优先级设置
                        Process_Data();//数据处理线程
                    }));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Process Data Task Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                LER_PC.one_second_count = 0;
            }
            else
            {
                // Reset_Connect closes the serial port and restores the UI for a new attempt.
                Reset_Connect();
                MessageBox.Show("Failed to Connect 3D printers!!", "Attention", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            MainWindow.MW.Dispatcher.Invoke(() =>
            {
                MainWindow.MW.ConnectOrDisconnect_Button.IsEnabled = true;
            });
        }
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 启动连接测试
        private static bool Link_Test()
        {
            // Sends "<M115>\r\n" and waits about 2 s for a reply carrying the firmware version.
            // Versions below 4.1 are refused with a message.
            int loop = 0;
            string printer_answer = "";//打印机 返回的应答信息
            string receive_str = "";
            string M115_CMD = "<M115>" + "\r\n";
            if (LER_PC.link_method == 0)
            {
                Byte[] sendBytes = Encoding.GetEncoding("GBK").GetBytes(M115_CMD);

                IPAddress ip;
                // A printer address that does not parse, such as the placeholder, fails at once
                // without sending anything.
                if (IPAddress.TryParse(LER_Printer.IP, out ip) == true)//验证IP地址是否为(0.0.0.0)类型
                {
                    LER_Printer.EndPoint = new IPEndPoint(ip, Convert.ToInt16(LER_Printer.IP_Port));
                    // Old datagrams are drained so only the answer to this request is read.
                    while (LER_PC.UDP.Available != 0)
                    {
                        try
                        {
                            Encoding.GetEncoding("GBK").GetString(LER_PC.UDP.Receive(ref LER_Printer.EndPoint));//读取数据
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, "Error 5", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    try
                    {
                        LER_PC.UDP.Send(sendBytes, sendBytes.Length, LER_Printer.EndPoint);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error 4", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }

                    LER_PC.send_count += M115_CMD.Length;

                    MainWindow.MW.Dispatcher.Invoke(() =>
                    {
                        MainWindow.MW.Send_Count_Window.Text = LER_PC.send_count.ToString();
                        MainWindow.MW.Receive_TextBox.Text += ("\r\n" + M115_CMD);
                    });

                    // 200 polls of 10 ms each give a window of about 2 s.
                    while (loop < 200)//loop 循环判断时间，2s 未连接成功，返回失败
                    {
                        Thread.Sleep(10);
                        if (LER_PC.UDP.Available != 0)
                        {
                            try
                            {
                                printer_answer = Encoding.GetEncoding("GBK").GetString(LER_PC.UDP.Receive(ref LER_Printer.EndPoint));//读取数据
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message, "Error 5", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                            // The receive counter is set to the size of the last chunk rather than
                            // added to.
                            LER_PC.receive_count = printer_answer.Length;
                            MainWindow.MW.Dispatcher.Invoke(() =>
                            {
                                MainWindow.MW.Receive_Count_Window.Text = LER_PC.receive_count.ToString();
                                MainWindow.MW.Receive_TextBox.Text += printer_answer;
                            });
                            receive_str += printer_answer;
                        }
                        loop++;
                        // UDP needs "talnevel" in the reply and the text to end with "ok\r\n".
                        // Serial only checks for the version key and an "ok" anywhere in the text.
                        if (receive_str.Contains("talnevel") && receive_str.EndsWith("ok\r\n"))
                        {
                            // Four characters are read, starting one past the key, and the number
                            // after "V" is taken. If the text after the key is "xV4.1.2" (any
                            // character for x), "V4.1" gives 4.1 and is accepted. The
                            // six-character re-read "V4.1.2" is used only in the message.
                            int index = receive_str.IndexOf("FIRMWARE_VERSION: ");
                            string version = receive_str.Substring(index + "FIRMWARE_VERSION: ".Length + 1, "Vx.x".Length);
                            string temp;
                            double version_num = Convert.ToDouble(Get_String_Value(version, "V", out temp)); 
                            version = receive_str.Substring(index + "FIRMWARE_VERSION: ".Length + 1, "Vx.x.x".Length);
                            if (version_num < 4.1)//小于 V4.1.0 版本
                            {
                                MessageBox.Show("The current firmware version (" + version + ") of the motherboard is old,\r\nPlease upgrade the motherboard firmware to V4.1.0 or above", "Motherboard firmware version tips", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                return false;
                            }
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
            else if (LER_PC.link_method == 1)
            {
                receive_str = "";
                if (LER_Printer.SerialPort != "")//判断串口号是否为空
                {
                    try
                    {
                        // The port is closed first, because SerialPort refuses a new PortName
                        // while open. Each attempt also starts again at 115200.
                        LER_PC.SerialPort.Close();
                        LER_PC.SerialPort.PortName = LER_Printer.SerialPort;//串口号
                        LER_PC.SerialPort.BaudRate = 115200;
                        LER_PC.SerialPort.DataBits = 8;
                        LER_PC.SerialPort.StopBits = StopBits.One;
                        LER_PC.SerialPort.ReadTimeout = 2000;//设置读取数据的超时时间为 2000ms
                        LER_PC.SerialPort.Open();
                    }
                    catch
                    {
                        return false;
                    }

                    if (LER_PC.SerialPort.IsOpen == true)
                    {
                        try
                        {

                            LER_PC.SerialPort.Encoding = Encoding.GetEncoding("GBK");
                            LER_PC.SerialPort.Write(M115_CMD);
                        }
                        catch
                        {
                            return false;
                        }
                        LER_PC.send_count += M115_CMD.Length;
                        MainWindow.MW.Dispatcher.Invoke(() =>
                        {
                            MainWindow.MW.Send_Count_Window.Text = LER_PC.send_count.ToString();
                        });
                    }
                    // 40 polls of 50 ms each give the same window of about 2 s as the UDP path.
                    // ReadExisting returns at once, so ReadTimeout does not slow the loop.
                    for (loop = 0; loop < 40; loop++)
                    {
                        Thread.Sleep(50);
                        if (LER_PC.SerialPort.BytesToRead != 0)
                        {
                            try
                            {
                                printer_answer = LER_PC.SerialPort.ReadExisting();  //读取数据
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message, "Serial Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                            LER_PC.receive_count = printer_answer.Length;
                            MainWindow.MW.Dispatcher.Invoke(() =>
                            {
                                MainWindow.MW.Receive_Count_Window.Text = LER_PC.receive_count.ToString();
                                MainWindow.MW.Receive_TextBox.Text += printer_answer;
                            });
                            receive_str += printer_answer;
                        }
                        if (receive_str.Contains("FIRMWARE_VERSION:") && receive_str.Contains("ok\r\n"))
                        {
                            int index = receive_str.IndexOf("FIRMWARE_VERSION: ");
                            string version = receive_str.Substring(index + "FIRMWARE_VERSION: ".Length + 1, "Vx.x".Length);
                            string temp;
                            double version_num = Convert.ToDouble(Get_String_Value(version, "V", out temp));
                            version = receive_str.Substring(index + "FIRMWARE_VERSION: ".Length + 1, "Vx.x.x".Length);
                            if (version_num < 4.1)//小于 V4.1.0 版本
                            {
                                MessageBox.Show("The current firmware version (" + version + ") of the motherboard is old,\r\nPlease upgrade the motherboard firmware to V4.1.0 or above", "Motherboard firmware version tips", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                return false;
                            }
                            return true;
                        }
                    }
                }
                return false;
            }
            return false;
        }
        #endregion
        /////////////////////////////////////////////////////////////////////////////////////
        #region 复位连接参数
        public static void Reset_Connect()
        {
            // Clearing connect_status also ends the Process_Data loop, and it makes
            // OneSecond_Timer dispose itself on its next tick.
            LER_Printer.connect_status = false;
            LER_Printer.EndPoint = null;
            LER_Printer.IP = ("");
            LER_Printer.IP_Port = ("");
            LER_Printer.SerialPort = ("");
            LER_Printer.IsPrinting = false;
            LER_Printer.ReplyTimeout = 0;
            LER_PC.SerialPort.Close();
            LER_PC.send_buffer_wp = 0;
            LER_PC.send_buffer_rp = 0;
            for (int loop = 0; loop < LER_PC.send_buffer.Length; loop++)
            {
                LER_PC.send_buffer[loop] = ("");
            }
            LER_PC.receive_buffer = ("");
            LER_PC.isSendingGcodeFile = false;
            LER_PC.Gcode_File_Path = ("");
            LER_PC.Gcode_File_Name = ("");
            LER_PC.Gcode_File_Size = 0;
            LER_PC.Gcode_File_Offset = 0;
            LER_PC.Gcode_File_Count = 0;
            LER_PC.Gcode_File_send_cancel = false;
            LER_PC.Gcode_send_enable = false;
            LER_PC.Gcode_File_Info = null;
            // The null-conditional calls allow for a connection in which no transfer was ever
            // started.
            Transfer_speed_timer?.Dispose();
            LER_PC.Gcode_FS?.Close();
            LER_PC.Gcode_FS = null;
            LER_PC.Gcode_File_Progress = 0;
            LER_PC.receive_count = 0;
            LER_PC.send_count = 0;
            // BeginInvoke returns without waiting for the UI thread, so this method can run from
            // the data thread as the last step of Process_Data.
            MainWindow.MW.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindow.MW.Link_GroupBox.BorderBrush = new SolidColorBrush(Colors.Red);
                MainWindow.MW.ConnectOrDisconnect_Button.Content = "Connect";
                MainWindow.MW.Printer_Port_value_TextBlock.Text ="----";
                MainWindow.MW.Gcode_File_Path_Window.Text = "";
                MainWindow.MW.Gcode_File_Size_Window.Text = "";
                MainWindow.MW.NumberOfCommand_Window.Text = "0";
                MainWindow.MW.Receive_Count_Window.Text = "0";
                MainWindow.MW.Send_Count_Window.Text = "0";
                MainWindow.MW.WiFiLink_RadioButton.IsEnabled = true;
                MainWindow.MW.SerialPortLink_RadioButton.IsEnabled = true;
                MainWindow.MW.Printer_IP_ComboBox.IsEnabled = true;
                MainWindow.MW.PortRefreshButton.IsEnabled = true;
                if (MainWindow.MW.Movement_GroupBox.Visibility == Visibility.Collapsed)
                {
                    MainWindow.MW.Printing_GroupBox.Visibility = Visibility.Collapsed;
                    MainWindow.MW.Movement_GroupBox.Visibility = Visibility.Visible;
                }
                (MainWindow.MW.MainTabControl.Items[2] as TabItem).IsEnabled = true;
            }));
        }
        #endregion
    }
}
