/*
 * Runs KAcTiprg's calls end to end against the server that Backend starts in-process on a free
 * loopback port. Each test makes its own Backend, so rows, params and sessions never carry over
 * between tests. Values are checked after the round trip, and server faults are expected as
 * COMException carrying the server's message. Rows live in the server's shared Rows dictionary, so
 * a provider must be written with AS_ApplyUpdates before it can be read or executed.
 */
namespace KAcTiprgBD.Tests
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Xunit;

    public class KAcTiprgTests
    {
        /// <summary>
        /// Two rows, each an object[]; Assert.Equal compares nested arrays item by item, so
        /// read-backs can be checked against this array.
        /// </summary>
        private static readonly object[] Rows = { new object[] { 1, "uno" }, new object[] { 2, "dos" } };

        [Fact]
        public void ProgramLogin_ReturnsTheUser_OrTheServersErrorText()
        {
            using (Backend backend = new Backend(login: false))
            {
                object output;
                string error;
                // The server's ProgramLogin answers 0 and sets pDataOUT to an array holding only
                // the user name.
                Assert.Equal(0, backend.Client.ProgramLogin(new object[] { "ana", "clave" }, out output, out error));
                Assert.Equal(new object[] { "ana" }, output);
                // An empty password makes the server answer 1 with its error text; the test checks
                // only that the result is not 0.
                Assert.NotEqual(0, backend.Client.ProgramLogin(new object[] { "ana", "" }, out output, out error));
                Assert.Equal("Usuario o clave no validos", error);
            }
        }

        [Fact]
        public void ProgramLogin_ToAWrongService_ThrowsCOMException()
        {
            using (Backend backend = new Backend(login: false))
            {
                // The server's preamble compares the last path segment of the via with its own
                // service name and answers with a fault otherwise, so this login is expected to
                // throw rather than return a nonzero code.
                backend.Client.Set_Appserver(backend.Address, "Otro");
                object output;
                string error;
                Assert.Throws<COMException>(() => backend.Client.ProgramLogin(new object[] { "ana", "clave" }, out output, out error));
            }
        }

        [Fact]
        public void ApplyUpdates_ThenGetRecords_ReadsTheRowsBack()
        {
            using (Backend backend = new Backend())
            {
                object owner = null;
                object parameters = new object[] { 1 };
                int errors, count;
                // The server's AS_ApplyUpdates returns null; the test expects that null to reach
                // the caller as DBNull.Value.
                Assert.Equal(DBNull.Value, backend.Client.AS_ApplyUpdates("Personas", Rows, 0, out errors, ref owner));
                Assert.Equal(0, errors);
                // Count -1 takes the server's Count < 0 branch and returns every row (here 2);
                // parameters come back unchanged through the ref.
                Assert.Equal(Rows, backend.Client.AS_GetRecords("Personas", -1, out count, 0, "", ref parameters, ref owner));
                Assert.Equal(2, count);
                Assert.Equal(new object[] { 1 }, parameters);
                // Count 1 goes through Take(1), so only the first row returns.
                Assert.Single((object[])backend.Client.AS_GetRecords("Personas", 1, out count, 0, "", ref parameters, ref owner));
            }
        }

        [Fact]
        public void GetRecords_SendsItsParamsAsAnArray()
        {
            using (Backend backend = new Backend())
            {
                object owner = null;
                int errors, count;
                backend.Client.AS_ApplyUpdates("Personas", Rows, 0, out errors, ref owner);
                // Sends a value as the params of a read, then reads back what the server stored
                // for the provider.
                Func<object, object> sent = parameters =>
                {
                    backend.Client.AS_GetRecords("Personas", -1, out count, 0, null, ref parameters, ref owner);
                    return backend.Client.AS_GetParams("Personas", ref owner);
                };
                // 5 is expected to arrive wrapped as { 5 }, DBNull.Value as { "" }, and an array
                // unchanged.
                Assert.Equal(new object[] { 5 }, sent(5));
                Assert.Equal(new object[] { "" }, sent(DBNull.Value));
                Assert.Equal(new object[] { 1, "a" }, sent(new object[] { 1, "a" }));
            }
        }

        [Fact]
        public void GetProviderNames_ListsTheProvidersWritten()
        {
            using (Backend backend = new Backend())
            {
                object owner = null;
                int errors;
                // Written as B then A; the server lists names in ordinal order, so A comes first.
                backend.Client.AS_ApplyUpdates("B", Rows, 0, out errors, ref owner);
                backend.Client.AS_ApplyUpdates("A", Rows, 0, out errors, ref owner);
                Assert.Equal(new object[] { "A", "B" }, backend.Client.AS_GetProviderNames());
            }
        }

        [Fact]
        public void DataRequest_AndRowRequest_ReturnWhatTheyAreSent()
        {
            using (Backend backend = new Backend())
            {
                object owner = null;
                Assert.Equal(new object[] { 1, "a" }, backend.Client.AS_DataRequest("Personas", new object[] { 1, "a" }));
                Assert.Equal(new object[] { "" }, backend.Client.AS_DataRequest("Personas", DBNull.Value));
                // 5 is not an array, so the call is expected to fail with a COMException whose
                // message starts with the InvalidCastException type name.
                COMException ex = Assert.Throws<COMException>(() => backend.Client.AS_DataRequest("Personas", 5));
                Assert.StartsWith("System.InvalidCastException", ex.Message);
                Assert.Equal(Rows[0], backend.Client.AS_RowRequest("Personas", Rows[0], 0, ref owner));
            }
        }

        [Fact]
        public void Execute_StoresItsParams_AndReportsTheServersFaults()
        {
            using (Backend backend = new Backend())
            {
                object owner = null;
                object parameters = new object[] { 7 };
                int errors;
                // The write creates Personas; without it the Execute below would fault as an
                // unknown provider.
                backend.Client.AS_ApplyUpdates("Personas", Rows, 0, out errors, ref owner);
                backend.Client.AS_Execute("Personas", "", ref parameters, ref owner);
                Assert.Equal(new object[] { 7 }, backend.Client.AS_GetParams("Personas", ref owner));
                // Nadie was never written, so the server's provider lookup throws, and the
                // COMException message is exactly the server's text.
                COMException ex = Assert.Throws<COMException>(() => backend.Client.AS_Execute("Nadie", "", ref parameters, ref owner));
                Assert.Equal("Proveedor desconocido: Nadie", ex.Message);

                // A second client opens its own connection and therefore its own session object on
                // the server; because it never logs in, its User stays null and the server rejects
                // every operation except ProgramLogin.
                KAcTiprg stranger = new KAcTiprg();
                stranger.Set_Appserver(backend.Address, Backend.Service);
                ex = Assert.Throws<COMException>(() => stranger.AS_GetProviderNames());
                Assert.Equal("Sesion no iniciada", ex.Message);
                stranger.Dispose();
            }
        }

        [Fact]
        public void ADroppedSession_IsRebuiltForReading_AndReportedOtherwise()
        {
            // With idleSeconds 1 the server sets a 1000 ms receive timeout, so each 2000 ms sleep
            // drops the connection.
            using (Backend backend = new Backend(idleSeconds: 1))
            {
                object owner = null;
                object parameters = DBNull.Value;
                int errors, count;
                backend.Client.AS_ApplyUpdates("Personas", Rows, 0, out errors, ref owner);
                Thread.Sleep(2000);
                // After the drop a read is expected to reconnect and still return the rows,
                // because rows are kept per server, not per session.
                Assert.Equal(Rows, backend.Client.AS_GetRecords("Personas", -1, out count, 0, "", ref parameters, ref owner));
                Thread.Sleep(2000);
                // After the second drop, other calls are expected to fail, with Generic's message
                // reporting the inactivity.
                Assert.Throws<COMException>(() => backend.Client.AS_Execute("Personas", "", ref parameters, ref owner));
                object output;
                COMException ex = Assert.Throws<COMException>(() => backend.Client.Generic(new object[] { 1 }, out output));
                Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
                backend.Client.Dispose();
            }
        }

        [Fact]
        public void Generic_EchoesItsInput()
        {
            using (Backend backend = new Backend())
            {
                object output;
                // The server's Generic returns pDataIN.Length, so two items give 2 and a
                // DBNull.Value sent as { "" } gives 1.
                Assert.Equal(2, backend.Client.Generic(new object[] { 1, "a" }, out output));
                Assert.Equal(new object[] { 1, "a" }, output);
                Assert.Equal(1, backend.Client.Generic(DBNull.Value, out output));
                Assert.Equal(new object[] { "" }, output);
            }
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            using (Backend backend = new Backend())
            {
                // The server's date is its DateTime.Now on the same machine; the two-minute window
                // allows for the round trip.
                Assert.InRange(backend.Client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ProgramCalls_ForwardTheirInput()
        {
            using (Backend backend = new Backend())
            {
                object[] input = { "PRG01", 2 };
                object output;
                string error;
                // The server echoes pArrPrograma, GenerarRMT returns the length (2), and
                // EjecutarSQL returns 0 with an empty error.
                backend.Client.BuscarPathProgramaArreglo(input, "p", "t", "u", out output);
                Assert.Equal(input, output);
                Assert.Equal(2, backend.Client.GenerarRMT(input));
                Assert.Equal(0, backend.Client.EjecutarSQL(input, out output, out error));
                Assert.Equal(input, output);
                Assert.Equal("", error);
                backend.Client.ActualizarSalidas("PRG01");
                // Void operations return nothing, so the arguments are checked through LastCalls,
                // which Dispatch fills before it invokes the operation.
                Assert.Equal(new object[] { "PRG01" }, backend.Server.LastCalls["ActualizarSalidas"]);
                backend.Client.AsignaEmpresa(input);
                // AsignaEmpresa's one argument is the whole array, so the recorded arguments are {
                // input }.
                Assert.Equal(new object[] { input }, backend.Server.LastCalls["AsignaEmpresa"]);
                // A string where an array is expected makes the call fail with a COMException.
                Assert.Throws<COMException>(() => backend.Client.GenerarRMT("PRG01"));
            }
        }

        [Fact]
        public void Dispose_ClosesTheSession()
        {
            using (Backend backend = new Backend())
            {
                object output;
                backend.Client.Dispose();
                // After Dispose the client is expected to throw rather than open a new session.
                Assert.Throws<COMException>(() => backend.Client.Generic(new object[] { 1 }, out output));
            }
        }
    }
}
