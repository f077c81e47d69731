// Plain stand-in for the back-end server: one object a session, each operation computed from its
// input; the rows and parameters are the server's, shared by every session.
namespace KAcTiprgWCF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using KAcTiprgBD.ServiceReference;

    public class KAcTiprgWCFService : IKAcTiprgWCF
    {
        private readonly KAcTiprgWCFServer server;

        /// <summary>
        /// The logged-in user; null until ProgramLogin succeeds.
        /// </summary>
        public string User;

        public KAcTiprgWCFService(KAcTiprgWCFServer server)
        {
            this.server = server;
        }

        private List<object> Provider(string ProviderName)
        {
            List<object> rows;
            if (!server.Rows.TryGetValue(ProviderName, out rows))
                throw new ArgumentException("Proveedor desconocido: " + ProviderName);
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            if (!server.Rows.ContainsKey(ProviderName))
                server.Rows[ProviderName] = new List<object>();
            server.Rows[ProviderName].AddRange((object[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> rows = Provider(ProviderName);
            server.Params[ProviderName] = Params;
            object[] result = Count < 0 ? rows.ToArray() : rows.Take(Count).ToArray();
            RecsOut = result.Length;
            return result;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return server.Rows.Keys.OrderBy(name => name, StringComparer.Ordinal).ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object parameters;
            server.Params.TryGetValue(ProviderName, out parameters);
            return parameters;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider(ProviderName);
            server.Params[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string password = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            User = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
