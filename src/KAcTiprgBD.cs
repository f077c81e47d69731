/*
 * A COM-visible class relays each call from a COM client to a WCF channel of type IKAcTiprgWCF and
 * hands the service's results back, first turning inputs such as DBNull or single values into the
 * object arrays the contract expects. Set_Appserver must be called before anything else: it stores
 * the address and service and builds the channel held in com, which every other method uses.
 * ProgramLogin keeps its input in g_data_in, so that after a CommunicationException the AS_
 * methods other than AS_Execute can call InicializaServer to rebuild the channel, log in again
 * with that input, and retry their call once. Service errors are rethrown as COMException, with
 * timeouts reported using the fixed inactivity text in Message, and Dispose closes the channel, or
 * aborts it when it has faulted.
 */
namespace KAcTiprgBD
{
    using System;
    using System.Runtime.InteropServices;
    using Midas;
    using KAcTiprgBD.ServiceReference;
    using KactusDiscovery;
    using System.ServiceModel;

    #region KAcTiprg
    /// <summary>
    /// AutoDual gives COM clients both early-bound and late-bound access to the public members, and
    /// the ProgId is the name by which they create the object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [GuidAttribute("E9C48809-14D3-4B6E-B2FF-29DD120725F0")]
    [ProgId("KAcTiprgBD.KAcTiprg")]
    public class KAcTiprg : IKAcTiprg, IAppServer, IDisposable
    {
        /// <summary>
        /// The channel used by every call; it stays null until Set_Appserver runs and is replaced
        /// each time Set_Appserver runs again, including from InicializaServer.
        /// </summary>
        private IKAcTiprgWCF com;
        /// <summary>
        /// Fixed inactivity text appended to timeout errors, and in several methods to
        /// communication errors as well, in place of the exception's own message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Variables Globales
        /// <summary>
        /// Login input saved by ProgramLogin so that InicializaServer can send the same data again
        /// when it reconnects.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These receive the outputs of the repeated login; only g_Txterror is read afterwards, as
        /// the text of the COMException raised when that login fails.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver so that InicializaServer can rebuild the channel against the same
        /// endpoint.
        /// </summary>
        string g_address;
        string g_service;

        #endregion

        #region Constructor
        /// <summary>
        /// COM creation through the ProgId needs a public parameterless constructor; no channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public KAcTiprg()
        {
        }
        #endregion

        #region Metodos Privados

        /// <summary>
        /// Permite conectarse al Servidor e Inicializar variables globales
        /// </summary>
        private void InicializaServer()
        {
            // Rebuilding the channel aborts the broken one first, so the login that follows goes
            // over a fresh channel.
            Set_Appserver(g_address, g_service);
            // A nonzero login result, a timeout included, is turned into a COM error carrying the
            // error text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
                throw new COMException(g_Txterror);
        }

        #endregion

        #region Implementacion IKAcTiprg

        public void Set_Appserver(string address, string service)
        {
            // The endpoint is stored before the channel is built, so a later reconnect reuses
            // these exact values.
            g_address = address;
            g_service = service;
            // Every call aborts the previous channel and replaces it; the new channel is the one
            // used by all later calls.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKAcTiprgWCF>(address, service).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IAppserver Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch has to come first;
            // the CommunicationException clause then catches only transport-level failures, which
            // trigger a reconnect and a single retry.
            try
            {
                // A null result becomes DBNull.Value, so the COM caller receives a database null
                // rather than an empty reference.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // An exception thrown by the reconnect or by this retry leaves the method
                // directly, because the sibling catch clauses below do not handle exceptions
                // raised inside a catch block.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                // The type name and the message are joined with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }			
        }       

        /// <summary>
        /// Permite obtener información relacionada de un procedimiento almacenado
        /// </summary>
        /// <param name="ProviderName">Nombre del procedimiento almacenado ejemplo "DataSetProviderTPRG0004A"</param>
        public object AS_GetRecords(string ProviderName, int Count,out int RecsOut,int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Inputs are normalised before the call, for example Params = DBNull becomes data_in =
            // [""], Params = 5 becomes [5], and an object[] is passed through unchanged.
            if (CommandText == null)
                CommandText = "";
            if (Params is System.DBNull)
                Params = "";

            object[] data_in;
            if (Params is object[])
            {
                data_in = (object[])Params;
            } 
            else
            {
                data_in = new object[1];
                data_in[0] = Params;
            }

            object obj_temp;
            try
            {
                // data_in goes by reference, so whatever parameter array the service sends back
                // replaces it.
                obj_temp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data_in, ref OwnerData);
                // The parameter values the service hands back in data_in are returned in Params.
                Params = data_in;
                return obj_temp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The retry sends the same data_in array that was prepared for the first attempt.
                obj_temp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref  data_in, ref OwnerData);
                Params = data_in;
                return obj_temp;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }	
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pdataIn = null;

            try
            {
                // Any value that is not DBNull must be an object[]; another type throws
                // InvalidCastException inside the try, and the last catch turns it into a
                // COMException. DBNull becomes [""].
                if (!(Data is DBNull))
                    pdataIn = (object[])Data;
                else
                {
                    pdataIn = new Object[1];
                    pdataIn[0] = "";
                }
                // pdataIn is assigned before this call, so the retry in the CommunicationException
                // handler sends the same array.
                return com.AS_DataRequest(ProviderName, pdataIn);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pdataIn);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }		
        }

        public object AS_GetProviderNames()
        {
            //Obtiene los nombres de los procedimientos almacenados
            try
            {
                // Like the other AS_ methods, a transport failure leads to a reconnect and one
                // retry.
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }		
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            //nombre del procedimiento almacenado
            //OwnerData (info paràmetros en un ADO)
            try
            {
                // OwnerData goes to the service by reference, and on a retry it is sent again as
                // the first attempt left it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }	
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            //nombre del procedimiento almacenado
            try
            {
                // Row is forwarded unchanged, without the DBNull or array conversion used in
                // AS_GetRecords.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }	
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Params goes by reference with no DBNull conversion, and unlike the other AS_
                // methods a CommunicationException is not retried but reported straight away.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast and the call, so InicializaServer reuses it
                // even if this login fails.
                g_data_in = p_data_in;
                // A non-array argument throws InvalidCastException here, which the last catch
                // reports as a COMException.
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                // The service's return code is passed back unchanged; InicializaServer treats any
                // nonzero value as a failed login.
                int Retorno = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return Retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                // A timeout does not throw here: the caller gets -1, a failed login, an output of 0
                // and the timeout text.
                p_data_out = 0;
                p_txtError = ex.Message;
                return -1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }	
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            // DBNull becomes [""], and any other value must be an object[].
            if (pDataIN is DBNull)
            {
                data_in = new Object[1];
                data_in[0] = "";
            } 
            else 
            {
                // This cast sits before the try, so an InvalidCastException from a non-array
                // argument reaches the caller as it is, not as a COMException.
                data_in = (object[])pDataIN;
            }

            try
            {
                object[] data_out;
                int Retorno = com.Generic(data_in, out data_out);
                pDataOUT = data_out;
                return Retorno;
             }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure is reported with the inactivity text instead of being
                // retried.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }	
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's DateTime as the service reports it; this method does not
                // reconnect or retry.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                // From here on, errors join the type name and the text with two spaces.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            } 
        }
      
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is sent as it is, and no result comes back.
                com.ActualizarSalidas(pStCodProg);
            }                        
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }           
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {           
            try
            {
                // pArrPrograma must be an object[]; the array the service returns is handed back
                // to the COM caller as a plain object.
                object[] data_in = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                // The argument must be an object[], and the service's integer result is returned
                // unchanged.
                return com.GenerarRMT(data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;
                // The argument must be an object[], and nothing comes back except errors, which
                // are converted to COMException.
                com.AsignaEmpresa(data_in);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);

            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {           
            try
            {
                object[] data_in = (object[])pDataIN;
                object[] data_out;
                // The service's return code, output array and error text all go back to the
                // caller; the error text is not turned into an exception.
                int Retorno = com.EjecutarSQL(data_in, out data_out, out pStError);
                pDataOUT = data_out;
                return Retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Does nothing when no channel was ever created.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel cannot be closed gracefully, since Close throws on it, so
                // it is aborted instead; any other state gets a normal Close.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();

                }
                else
                {
                    ((IClientChannel)com).Close();

                }
            }
        }
        #endregion
    }

    #endregion

    #region IKAcTiprg

    /// <summary>
    /// The COM interface for the operations that are not AS_ methods; the AS_ methods are
    /// implemented for IAppServer and are not declared here.
    /// </summary>
    [Guid("28356BC3-EE33-4C74-A783-974427BBA955"), ComVisible(true)]
    public interface IKAcTiprg
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel they all use.
        /// </summary>
        void Set_Appserver(string address, string service);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();     
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);      
    }
    #endregion
}
