/*
 * Exposes a WCF service session to COM clients, forwarding each call on a channel built by
 * Set_Appserver and turning COM variants such as DBNull, single values and object arrays into the
 * shapes the service contract takes. Set_Appserver must run first and ProgramLogin should follow,
 * because InicializaServer replays the login payload stored by ProgramLogin whenever a connection
 * has to be rebuilt. Server faults reach the caller as COMExceptions carrying the server's
 * message. On a connection failure, five operations reconnect and retry once, AS_ApplyUpdates and
 * EjecutarSQL reconnect and then throw, and the rest pass the failure on without reconnecting.
 */
using System;
using KactusDiscovery;
using Midas;
using System.ServiceModel;
using System.Runtime.InteropServices;
using ObteMex.ServiceReference;
namespace ObteMex 
{
    /// <summary>
    /// AutoDual publishes a class interface holding every public member so COM clients can bind
    /// early; reordering or removing public members changes that interface's layout for such
    /// clients.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("131E32AF-1C36-42BA-BAF8-43BE80DCE981")]
    [ProgId("ObteMex.GarteLor")]
    public class GarteLor : IServiceGateway, IAppServer, IDisposable
    {
        /// <summary>
        /// Session channel used by every call; it stays null until Set_Appserver runs, and a call
        /// made before then fails with a NullReferenceException that the general catch turns into a
        /// COMException.
        /// </summary>
        private IGarteLorWCF com;
        /// <summary>
        /// Appended to the exception type name when a connection fails or times out; the IAppServer
        /// methods and Generic join the two with no separator, and the other gateway methods put
        /// two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Creates no channel, so Set_Appserver has to be called before any service call.
        /// </summary>
        public GarteLor()
        {
             
        }

        /// <summary>
        /// Rebuilds the session and replays the last ProgramLogin payload; only a login result of
        /// exactly 1 throws, so a retrying caller never reaches its retry after a failed login,
        /// while any other result lets it continue.
        /// </summary>
        private void InicializaServer()
        {
            // Builds a new channel from the stored endpoint values; the old one is aborted, and
            // the new session starts with no server-side state.
            Set_Appserver(g_host, g_port);
            // The replay overwrites g_data_out and g_Txterror, and ProgramLogin writes the same
            // payload back into g_data_in.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            } 
        }

        /// <summary>
        /// Payload of the last ProgramLogin call, kept so InicializaServer can log in again with
        /// it; it is null until ProgramLogin has run.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint from the last Set_Appserver call, which InicializaServer reuses to rebuild the
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // The new channel is built before the old one is touched, so if this constructor
            // throws, com keeps the old channel even though g_host and g_port already hold the new
            // values.
            ServiceWrapper<IGarteLorWCF> wrapper = new ServiceWrapper<IGarteLorWCF>(host, port);
            // Abort drops the old channel at once without a close handshake, which also works when
            // that channel is faulted.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = wrapper.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch has to stay first;
            // otherwise server faults would be handled as connection failures and trigger a
            // reconnect.
            try
            {
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM receives as a Null variant
                // rather than Empty.
                return ret == null ? DBNull.Value : ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {   
                // Reconnects and logs in again, but does not send the delta a second time, as the
                // server may have applied it before the failure; the caller gets the inactivity
                // message.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {   
                // A timeout is handled the same way: reconnect, then report, without resending the
                // delta.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }        
        }

        /// <summary>
        /// A null CommandText is sent as an empty string, and Params is always sent as an object
        /// array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            // DBNull becomes an empty string, which the next step wraps, so the server receives
            // {""}.
            if (Params is DBNull)
                Params = "";

            object[] lParams;
            // An array is passed on as it is; any other single value is wrapped, so Params = 5 is
            // sent as {5}.
            if (Params is object[])
                lParams = (object[])Params;
            else
            {
                lParams = new object[1];
                lParams[0] = Params;
            }

            try
            {
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                // On success the caller's Params comes back as an empty string, and values the
                // server writes into lParams are not passed back.
                Params = "";
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {   
                InicializaServer();
                // This second call sits outside the try, so its failure reaches the caller as the
                // WCF exception itself rather than a COMException.
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                // Unlike the other retrying methods, a timeout here also reconnects and retries.
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lParams, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] param;
            // Data has to be DBNull or an object array; DBNull is sent as {""}.
            if (!(Data is DBNull)) param = (object[])Data;
            else
            {
                param = new object[1];
                param[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {   
                InicializaServer();
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported without reconnecting, so the next call uses the same
                // channel.
                throw new COMException(ex.GetType().FullName + Message);
            }           
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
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
            try
            {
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
            try
            {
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
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {   
                // No reconnect here: a connection failure is passed on with only its own message,
                // and the channel is left as it is.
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

        #region IServiceGateway Members

        /// <summary>
        /// Returns the server's login result. On a communication failure or timeout it returns 1,
        /// as for a failed login, with the exception text as the error, and does not throw;
        /// InicializaServer then reports that text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so a later reconnect replays this exact
                // payload even if this login fails.
                g_data_in = p_data_in;
                // A p_data_in that is not an object array fails this cast, which is reported as a
                // COMException.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int ret = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On this path p_data_out gets a boxed 0 rather than an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lp_dataIN;
            // DBNull is sent as the one-element array {""}; any other value has to be an object
            // array.
            if (pDataIN is DBNull)
            {
                lp_dataIN = new object[1];
                lp_dataIN[0] = "";
                
            }
            else
            {
                lp_dataIN = (object[])pDataIN;
            }
            try
            {
                object[] lp_data_out;
                int ret = com.Generic(lp_dataIN, out lp_data_out);
                pDataOUT = lp_data_out;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Generic never reconnects, so after a connection failure the next call uses the
                // same channel.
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
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Like this one, the following gateway methods separate the type name and text
                // with two spaces, and only EjecutarSQL reconnects.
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
                // pDataOUT is set only when the call succeeds, because every failure path throws.
                object[] lArrPrograma = (object[])pArrPrograma;
                object[] lpDataOUT;
                com.BuscarPathProgramaArreglo(lArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lpDataOUT);
                pDataOUT = lpDataOUT;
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
                // A pDataIN that is not an object array fails this cast inside the try and is
                // reported with the InvalidCastException type name.
                object[] lDataIN = (object[])pDataIN;
                return com.GenerarRMT(lDataIN);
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
                object[] lDataIN = (object[])pDataIN;
                com.AsignaEmpresa(lDataIN);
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
                object[] lpDataIN = (object[])pDataIN;
                object[] lpDataOUT;

                // The server's result and error text are returned as given and are not turned into
                // an exception here.
                int ret = com.EjecutarSQL(lpDataIN, out lpDataOUT, out pStError);
                pDataOUT = lpDataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects and logs in again, but does not run the SQL a second time, as a
                // statement that reached the server before the failure would run twice.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                // A timeout also reconnects without running the statement again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        

        #endregion

       
        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
                // otherwise Close ends the session normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }

        #endregion
    }
}
