// Starts the stand-in for the amplifier (Amplifier: the DSP protocol on a TCP port) and for its
// WiFi module (WiFiModuleServer: the module's HTTP endpoints), then reads what happens on the
// board from standard input, one command a line (see Amplifier.Execute); "quit" ends it.
//
//   mono DspStandIn.exe [--address 127.0.0.1] [--port 2001] [--http-port 8081] [--firmware 030200]
using System;
using System.Threading;

namespace DspStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = "127.0.0.1", firmware = "030200";
            int port = 2001, httpPort = 8081;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--address": address = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--http-port": httpPort = int.Parse(args[i + 1]); break;
                    case "--firmware": firmware = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return;
                }
            }
            var amplifier = new Amplifier(address, port) { Firmware = firmware };
            var module = new WiFiModuleServer(address, httpPort);
            Console.WriteLine("DSP on {0}:{1}, WiFi module on http://{0}:{2}/", address, amplifier.Port, httpPort);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    amplifier.Stop();
                    module.Stop();
                    return;
                }
                try
                {
                    Console.WriteLine(amplifier.Execute(line));
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
