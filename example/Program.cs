// Does a COM client's part: Set_Appserver, ProgramLogin, a write and a read, the server's date.
// Arguments: address service user password, defaults localhost:8733 KAcTiprgWCF demo demo.
namespace Example
{
    using System;
    using System.Runtime.InteropServices;
    using KAcTiprgBD;

    public static class Program
    {
        public static void Main(string[] args)
        {
            // Arguments are positional, so each one that is missing takes its default; "host:1
            // Svc" sets only the address and the service.
            string address = args.Length > 0 ? args[0] : "localhost:8733";
            string service = args.Length > 1 ? args[1] : "KAcTiprgWCF";
            string user = args.Length > 2 ? args[2] : "demo";
            string password = args.Length > 3 ? args[3] : "demo";
            KAcTiprg client = new KAcTiprg();
            try
            {
                client.Set_Appserver(address, service);
                object login;
                string error;
                // A nonzero result means the login was refused, and error then carries the
                // server's text.
                if (client.ProgramLogin(new object[] { user, password }, out login, out error) != 0)
                {
                    Console.WriteLine("Login refused: " + error);
                    return;
                }
                Console.WriteLine("Logged in: " + ((object[])login)[0]);
                int errors, count;
                // Both are passed by ref, so the calls may replace them; per the tests,
                // DBNull.Value as params reaches the server as an array holding "".
                object owner = null, parameters = DBNull.Value;
                object[] rows = { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
                client.AS_ApplyUpdates("Demo", rows, 0, out errors, ref owner);
                // Count -1 asks for every row; the provider exists only because the write above
                // created it.
                object[] read = (object[])client.AS_GetRecords("Demo", -1, out count, 0, null, ref parameters, ref owner);
                Console.WriteLine("Rows read: " + count);
                // Each row is cast to object[] by the foreach, so a row of another type throws
                // InvalidCastException.
                foreach (object[] row in read)
                    Console.WriteLine("  " + string.Join(", ", row));
                Console.WriteLine("Server date: " + client.BuscarFechaServidor());
            }
            catch (COMException ex)
            {
                // Faults from the server arrive as COMException with the fault text in Message.
                Console.WriteLine("COMException: " + ex.Message);
            }
            finally
            {
                // This also runs after a refused login returns early.
                client.Dispose();
            }
        }
    }
}
