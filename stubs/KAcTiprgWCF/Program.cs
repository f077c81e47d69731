// Plain stand-in for the back-end server: serves the contract on loopback until stopped.
// Arguments: [port] [service] [idleSeconds], defaults 8733 KAcTiprgWCF 600.
namespace KAcTiprgWCF
{
    using System;
    using System.Threading;

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8733;
            string service = args.Length > 1 ? args[1] : "KAcTiprgWCF";
            int idleSeconds = args.Length > 2 ? int.Parse(args[2]) : 600;
            KAcTiprgWCFServer server = new KAcTiprgWCFServer(port, service, idleSeconds);
            server.Start();
            Console.WriteLine("net.tcp://localhost:" + server.Port + "/" + service);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
