/*
 * Tests parsing and ring-buffer helpers of Function, reaching its private static helpers through
 * reflection. CallPrivate finds a non-public static method by name and invokes it, and the
 * Get_String_Value wrapper reads the out parameter back from the argument array. The ring test
 * sets LER_PC's shared static read and write indexes and restores them afterwards.
 */
using System.Reflection;
using TALNEVEL;
using Xunit;

namespace TALNEVEL.Tests
{
    public class FunctionTests
    {
        private static object CallPrivate(string name, object[] args)
        {
            MethodInfo method = typeof(Function).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            return method.Invoke(null, args);
        }

        private static string Get_String_Value(string source, string key, out string remain)
        {
            object[] args = { source, key, null };
            string value = (string)CallPrivate("Get_String_Value", args);
            // Reflection writes out parameters back into the argument array, so remain is read
            // from slot 2 after Invoke.
            remain = (string)args[2];
            return value;
        }

        [Fact]
        public void Get_String_Value_reads_the_status_values_of_an_M86_reply()
        {
            string remain;
            // Current temperature, then the target read from the remainder after "/".
            Assert.Equal("25.5", Get_String_Value("echo:>:< S:3 T0:25.5/200 B:60/60", "T0:", out remain));
            Assert.Equal("/200 B:60/60", remain);
            Assert.Equal("200", Get_String_Value(remain, "/", out remain));

            // The expected values show the number is normalized: ".5" comes back as "0.5".
            Assert.Equal("0.5", Get_String_Value("K:.5 Zt:0", "K:", out remain));
            Assert.Equal("-0.05", Get_String_Value("Zt:-0.05 D:1", "Zt:", out remain));

            // A missing key yields an empty string and leaves the whole source as the remainder.
            Assert.Equal("", Get_String_Value("X:10 Y:20", "E:", out remain));
            Assert.Equal("X:10 Y:20", remain);
        }

        [Fact]
        public void ParsingString_takes_the_printer_address_from_a_search_reply()
        {
            Assert.Equal("192.168.1.25", Function.ParsingString("echo: talnevel IP 192.168.1.25 P8686 ok\r\n", "IP "));
        }

        [Fact]
        public void Get_CommanddHead_reduces_a_queued_command_to_its_head()
        {
            // The leading "<" and the parameters after the head are dropped.
            Assert.Equal("M20", CallPrivate("Get_CommanddHead", new object[] { "<M20 S:>\r\n" }));
        }

        [Fact]
        public void Get_NumberOfCommand_counts_across_the_end_of_the_ring()
        {
            // A read index past the write index means the queued commands wrap around the end of
            // the ring.
            LER_PC.send_buffer_rp = 14;
            LER_PC.send_buffer_wp = 2;
            try
            {
                Assert.Equal(4, Function.Get_NumberOfCommand());
            }
            finally
            {
                // Resetting both static indexes keeps the queue empty for other tests that read
                // LER_PC.
                LER_PC.send_buffer_rp = 0;
                LER_PC.send_buffer_wp = 0;
            }
        }
    }
}
