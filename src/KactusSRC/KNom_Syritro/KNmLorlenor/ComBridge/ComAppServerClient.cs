/*
 * Lets COM clients call a WCF application service. Set_Appserver builds a channel from two
 * arguments, and every other public method forwards to that channel, adapting COM values (DBNull,
 * single values, untyped arrays) to the object[] shapes the service contract expects. Failures
 * reach the caller as COMException. Some methods react to a CommunicationException or
 * TimeoutException by reconnecting through InicializaServer, which rebuilds the channel and
 * replays the last ProgramLogin input, and then repeat the call once; the rest report a fixed
 * session-expired text. Set_Appserver must run before any call, and ProgramLogin must run before a
 * reconnect can replay a login.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace ComBridge
{
    /// <summary>
    /// Registered for COM under this ProgId and Guid. AutoDual gives COM a dual class interface, so
    /// clients can bind early or late to every public method, including the AS_ members that
    /// IComAppServerClient does not declare.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KNmLorlenorBD.KNmLorlenor")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("F4D15433-C629-4329-8AFD-9515507D4096")]
    public class ComAppServerClient : IComAppServerClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Service proxy built by Set_Appserver and replaced on each reconnect. It is null until
        /// Set_Appserver runs, so an earlier call fails with a NullReferenceException, which the
        /// general catch wraps in a COMException.
        /// </summary>
        private ServiceReference.IAppServerService com;

        /// <summary>
        /// Input of the most recent ProgramLogin, kept so InicializaServer can log in again with
        /// the same data after the channel is rebuilt.
        /// </summary>
        object g_data_in;
        object g_data_out;
        /// <summary>
        /// Error text from a replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;

        /// <summary>
        /// Fixed Spanish notice that the inactivity time was exceeded and the user must log in
        /// again. It is appended to the exception type name when a method reports a lost connection
        /// or timeout instead of retrying.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Does nothing, so the channel exists only after Set_Appserver and COM clients must call
        /// it right after creating the object.
        /// </summary>
        public ComAppServerClient()
        {
        }

        /// <summary>
        /// The two Set_Appserver arguments, cached so InicializaServer can build an equal channel
        /// without help from the caller.
        /// </summary>
        string g_valueA;
        string g_valueB;

        /// <summary>
        /// Reconnects by building a new channel from the cached arguments and then calling
        /// ProgramLogin with the last login input. Only a login result of 1 throws. ProgramLogin
        /// turns communication errors and timeouts into a return of 0, so a replay that cannot
        /// reach the service does not stop the caller's retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Stores both arguments before building the channel so a later reconnect can reuse them;
        /// each call replaces com with a new channel.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerService>(valueA, valueB).Channel;
        }

        #region IAppServer Members

        /// <summary>
        /// Forwards to the service and maps a null result to DBNull.Value, so COM receives a
        /// database null. The FaultException handler must stay ahead of the CommunicationException
        /// one, because a service fault is a CommunicationException and would otherwise trigger a
        /// reconnect; this holds for every method here.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try //Primer intento de transaccion
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result != null)
                    return result;
                else
                    return DBNull.Value;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // On a lost connection, logs in again and repeats the call once. The repeated call
                // sits outside the try, so an exception it raises reaches the COM caller as thrown
                // rather than as a COMException.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result != null)
                    return result;
                else
                    return DBNull.Value;
            }
            catch (TimeoutException)
            {
                // A timeout is treated like a lost connection here: reconnect and try once more.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result != null)
                    return result;
                else
                    return DBNull.Value;
            }
            catch (Exception e)
            {
                // Any other error reports the exception type's full name directly followed by its
                // message, with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before the call. A null CommandText becomes "", a DBNull
        /// Params becomes "", and any Params that is not already an object[] is wrapped in a
        /// one-element array. For example, Params = 7 is sent as {7} and Params = DBNull as {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object result;

            object[] objetito;

            if(Params is object[] && !(Params is DBNull))
                objetito = (object[])Params;
            else
                objetito = new object[] { Params };

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objetito, ref OwnerData);
                // After a successful call the caller's Params is set to ""; values the service
                // returns through objetito are not copied back.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after reconnecting as AS_ApplyUpdates, reusing the objetito
                // already built.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objetito, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objetito, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[], and DBNull is sent as {""}. The cast runs before the
        /// try, so any other value raises an InvalidCastException that is not turned into a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objetito;
            
            if (!(Data is DBNull))
                objetito = (object[])Data;
            else
                objetito = new object[] { "" };
            try
            {
                return com.AS_DataRequest(ProviderName, objetito);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objetito);
            }
            catch (TimeoutException e)
            {
                // Unlike AS_ApplyUpdates, a timeout is not retried; the caller gets the exception
                // type name followed by the session-expired text.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same handling as AS_DataRequest: one retry after reconnecting on a lost connection, and
        /// the session-expired text on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same retry and timeout handling as AS_GetProviderNames; OwnerData passes straight
        /// through to the service.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same retry and timeout handling as AS_GetProviderNames.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retries. A lost connection is reported with its own message, and a timeout with
        /// the exception type name and the session-expired text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the channel, or aborts it when it has faulted, because Close on a faulted WCF
        /// channel throws. The cast assumes the proxy also implements IClientChannel, as WCF
        /// channel proxies do. Before Set_Appserver, com is null and this does nothing.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if(((IClientChannel)com).State == CommunicationState.Faulted)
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

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        // Metodos Propios de ComAppServerClient
        #region Propios

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Cached before the call so a later reconnect replays this login even if this call
                // fails.
                g_data_in = p_data_in; 
                
                object[] pDataOUT;
                // p_data_in must be an object[]; a different value throws inside the try and comes
                // back as a COMException.
                int result = com.ProgramLogin((object[])p_data_in, out  pDataOUT, out p_txtError);
                
                p_data_out = pDataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A lost connection or timeout is not thrown. The caller gets 0, an output holding
                // the boxed integer 0, and the exception's message; InicializaServer does not
                // treat that return as a failed login.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0; 
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }
        /// <summary>
        /// A DBNull input is sent as {""}, and any other value must be an object[]. That cast runs
        /// before the try, so a wrong type escapes as an InvalidCastException. No failure is
        /// retried, and lost connections and timeouts both report the session-expired text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objetito;
            if (pDataIN is DBNull)
                objetito = new object[] { "" };
            else
                objetito = (object[])pDataIN;

            try
            {

                object[] pDataOut;
                int Result = com.Generic(objetito, out pDataOut);
                pDataOUT = pDataOut;
                return Result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// This and the next four methods never retry. Service faults keep their message; lost
        /// connections and timeouts give the exception type name, two spaces and the
        /// session-expired text; other errors give the type name, two spaces and their own message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// pArrPrograma must be an object[]; the cast runs inside the try, so another type comes
        /// back as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOut;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);

                pDataOUT = pDataOut;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Retries once after reconnecting on both a lost connection and a timeout, like
        /// AS_ApplyUpdates. The retried call is outside the try, so its failures reach the caller
        /// as thrown, including the COMException from a failed replayed login.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[]pDataOut;
                int result = com.EjecutarSQL((object[])pDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[]pDataOut;
                int result = com.EjecutarSQL((object[])pDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[]pDataOut;
                int result = com.EjecutarSQL((object[])pDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion
    }
}
