/*
 * Holds the program's shared printer-link state in static fields, with no methods of its own.
 * Gcode collects command words as string constants. LER_Printer holds the printer's reported
 * state: connection, temperatures, fans, light colour, progress and multipliers. LER_PC holds the
 * PC side: the link method, a fixed 16-slot send buffer with separate read and write indices, the
 * UDP and serial objects, state for sending a G-code file, and timers. Because every field is
 * static, all callers read and write the same single copy.
 */
using System.Linq;
using System.Net;
using System.IO;
using System.Windows.Threading;
using System;
using System.Net.Sockets;
using System.Windows.Media;

namespace TALNEVEL
{
    /// <summary>
    /// Most constants are a bare command word; M20_U and M20_S add a trailing letter and colon
    /// after it.
    /// </summary>
    public class Gcode
    {
        public const string M2 = "M2";
        public const string M20_U = "M20 U:";
        public const string M20_S = "M20 S:";
        public const string M20 = "M20";
        public const string M24 = "M24";
        public const string M25 = "M25";
        public const string M114 = "M114";
        public const string M827 = "M827";
        public const string M828 = "M828";
        public const string M829 = "M829";
        public const string M32 = "M32";
        public const string M30 = "M30";
        public const string M104 = "M104";
        public const string M140 = "M140";
        public const string M150 = "M150";
        public const string M280 = "M280";
        public const string M106 = "M106";
        public const string M220 = "M220";
        public const string M221 = "M221";
        public const string M900 = "M900";
        public const string M87 = "M87";
        public const string M701 = "M701";
        public const string M702 = "M702";
        public const string M329 = "M329";
        public const string M999 = "M999";
        public const string M112 = "M112";
    }

    /// <summary>
    /// All members are static, so the program tracks exactly one printer at a time.
    /// </summary>
    public class LER_Printer
    {
        public static bool connect_status = false;          //连接状态
        public static bool IsPrinting = false;

        public static String IP = "";
        public static String IP_Port = "";
        /// <summary>
        /// Stays null until an address is resolved elsewhere.
        /// </summary>
        public static IPEndPoint EndPoint = null;
        public static String SerialPort = "";
        public static int ReplyTimeout = 0;

        public static int status = 0;
        /// <summary>
        /// Temperatures and fan values read 0 until the printer reports them.
        /// </summary>
        public static double current_temperature_P0 = 0;
        public static double current_temperature_P1 = 0;
        public static double current_temperature_B = 0;
        public static double target_temperature_P0 = 0;
        public static double target_temperature_P1 = 0;
        public static double target_temperature_B = 0;
        public static double fan0 = 0;
        public static double fan1 = 0;
        public static Color lightColor = Colors.White;
        public static uint active_extruder = 0;
        public static uint active_hotend = 0;

        public static double progress = 0;

        /// <summary>
        /// These start at 100, the neutral value for percentage multipliers such as those set by
        /// M220 and M221.
        /// </summary>
        public static double feedrate_multiplier = 100;
        public static double extrude_multiply = 100;
        public static double linear_advance = 0;
        
    }

    public class LER_PC
    {
        /// <summary>
        /// The constant fixes the number of slots in send_buffer, so read and write indices range
        /// from 0 to 15.
        /// </summary>
        public const int send_buffer_size = 16;                 //发送缓存

        /// <summary>
        /// Only 0 (UDP) and 1 (serial) are defined.
        /// </summary>
        public static uint link_method = 0;                     //连接方式 0：UDP 1：串口
        public static String IP = "";
        public static String IP_Port = "1208";

        /// <summary>
        /// Being volatile, each read and write of this flag is seen at once by other threads.
        /// </summary>
        public static volatile bool isSendingGcodeFile = false;

        public static volatile string receive_buffer = "";      //接收区
        public static bool send_enable = true;                  //发送使能
        /// <summary>
        /// send_buffer_rp and send_buffer_wp index into this array, one for reading and one for
        /// writing.
        /// </summary>
        public static volatile string[] send_buffer = new string[send_buffer_size];            //发送区
        public static volatile int send_buffer_rp = 0;          //发送区读
        public static volatile int send_buffer_wp = 0;          //发送区写

        public static string Current_Gcode = "";
        public static string Current_GcodeHead = "";

        /// <summary>
        /// The static initializer binds UDP port 1208 on all interfaces the first time LER_PC is
        /// used. If that port is already taken, the constructor throws and the type initializer
        /// fails with a TypeInitializationException.
        /// </summary>
        public static UdpClient UDP = new UdpClient(new IPEndPoint(IPAddress.Any, 1208));        

        /// <summary>
        /// Created unopened; a port name and Open are still needed before use.
        /// </summary>
        public static System.IO.Ports.SerialPort SerialPort = new System.IO.Ports.SerialPort();

        public static int send_count = 0;
        public static int receive_count = 0;

        public static string Gcode_File_Path = "";                          //文件路径
        public static string Gcode_File_Name = "";                          //文件名
        public static long Gcode_File_Size = 0;                             //文件大小
        /// <summary>
        /// The offset is unsigned while Gcode_File_Size is a signed long, so comparing them needs a
        /// cast.
        /// </summary>
        public static ulong Gcode_File_Offset = 0;                          //文件偏移
        public static uint Gcode_File_Count = 0;                            //发送文件包数
        public static bool Gcode_File_send_cancel = false;                  //发送取消标志
        public static bool Gcode_send_enable = false;                       //发送G代码使能
        public static FileInfo Gcode_File_Info = null;                      //文件信息
        public static FileStream Gcode_FS;                                  //文件流
        public static float Gcode_File_Progress = 0;                       //文件发送进度

        /// <summary>
        /// Both timer fields are null until a timer is created and assigned.
        /// </summary>
        public static System.Threading.Timer one_second_timer;              //1秒定时器
        public static int one_second_count = 0;                             //1秒计数器

        public static bool Adjust_P0_temperature = false;                   //调节了p0温度
        public static int Move_Slider = 0;                                  //滑块点击

        public static System.Threading.Timer search_timer;
    } 

}
