namespace KAcTiprgBD.Tests
{
    using System;
    using KAcTiprgWCF;

    /// <summary>
    /// The stand-in server in-process on a free loopback port, and a KAcTiprg pointed at it and,
    /// unless told otherwise, logged in.
    /// </summary>
    public sealed class Backend : IDisposable
    {
        public const string Service = "KAcTiprgWCF";
        public readonly KAcTiprgWCFServer Server;
        public readonly KAcTiprg Client = new KAcTiprg();
        public readonly string Address;

        public Backend(int idleSeconds = 60, bool login = true)
        {
            Server = new KAcTiprgWCFServer(0, Service, idleSeconds);
            Server.Start();
            Address = "localhost:" + Server.Port;
            Client.Set_Appserver(Address, Service);
            object output;
            string error;
            if (login)
                Client.ProgramLogin(new object[] { "ana", "clave" }, out output, out error);
        }

        public void Dispose()
        {
            Client.Dispose();
            Server.Stop();
        }
    }
}
