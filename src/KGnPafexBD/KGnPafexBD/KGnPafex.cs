/*
 * Exposes a remote service session to COM callers through both IKGnPafex and Midas.IAppServer,
 * forwarding each call to the IKGnPafexWCF channel held in com. Set_Appserver must run first to
 * build that channel, and ProgramLogin records the login data that InicializaServer later replays
 * to rebuild the session. Most methods turn WCF faults and other errors into COMException. Several
 * retry once after reconnecting when the channel reports a communication failure or timeout. COM
 * arguments arrive as object and are converted to the object arrays the contract expects.
 */
using System;
using System.Runtime.InteropServices;
using KGnPafexBD.ServiceReference;
using KactusDiscovery;

namespace KGnPafexBD
{
    /// <summary>
    /// AutoDual publishes a dual interface built from the public members, so COM clients can bind
    /// to these methods early or through IDispatch.
    /// </summary>
    [Guid("49E9E0B2-BB9D-403F-8ABF-2930BDD9C2A7")]
    [ProgId("KGnPafexBD.KGnPafex")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KGnPafex : IKGnPafex, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// constructor de la clase
        /// </summary>
        public KGnPafex()
        {
        }

        #region IKGnPafex Members


        /// <summary>
        /// Sends the caller's delta to the service. A null result is returned as DBNull.Value, so
        /// the COM caller gets DBNull instead of a null reference. lp_inicio is taken before the
        /// call so the timeout handler can measure how long the failed call ran.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DateTime lp_inicio = DateTime.Now;
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A communication failure is handled by building a new channel and logging in
                // again with the saved data, then sending the same delta once more.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (TimeoutException ex)
            {
                // Vencido el plazo del canal, el servidor pudo aplicar ya el delta: no se envía otra vez.
                // Antes del plazo es la sesión cerrada por el servidor (así la informa Mono): se reintenta.
                bool lp_vencido = DateTime.Now - lp_inicio >= ((System.ServiceModel.IContextChannel)com).OperationTimeout;
                // Worked example: with an OperationTimeout of 60 s, a timeout raised after 65 s
                // sets lp_vencido and the call fails once the session is rebuilt; one raised after
                // 2 s reconnects and resends. The check is made before InicializaServer, so
                // reconnect time is not counted.
                InicializaServer();
                // The text is the exception's full type name followed directly by the fixed
                // inactivity Message, with no separator.
                if (lp_vencido) throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (Exception ex)
            {
                // Any other failure becomes a COMException prefixed with the exception's type
                // name. This includes the NullReferenceException from a null com when
                // Set_Appserver was never called.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before reading records: a null CommandText becomes an empty
        /// string, and Params is always sent as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";

            object[] lp_params;
            // Example: Params = DBNull becomes "" and then the one-element array {""}; Params = 7
            // becomes {7}; an object[] is passed through unchanged.
            if ((Params is object[]) &&  (!(Params is System.DBNull)))
                 lp_params = (object[])Params;
            else
            {
                lp_params = new object[1];
                lp_params[0] = Params;
            }
            
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lp_params, ref OwnerData);
                // Params is handed back to the caller as an empty string after every successful
                // call, so values the service writes into lp_params do not reach the caller.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same reconnect-and-retry as AS_ApplyUpdates, reusing the already normalised
                // lp_params.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lp_params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here is always followed by a
                // reconnect and a second request, with no elapsed-time check.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lp_params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try block, so any other
        /// type reaches the caller as InvalidCastException rather than COMException. DBNull is
        /// replaced by the one-element array {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lp_params;
            if (!( Data is System.DBNull))
                lp_params = (object[])Data;
            else
            {
                lp_params = new object[1];
                lp_params[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, lp_params);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A communication failure is retried once on a fresh session. A timeout, by
                // contrast, is not retried and reports the type name followed by the inactivity
                // Message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lp_params);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// There are no arguments to convert. Error handling matches AS_DataRequest: reconnect and
        /// retry on communication failure, inactivity text on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference both to the first call and to the retry, so the caller
        /// sees whatever the last successful call left in it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as it is, without the array conversion that other methods apply.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never retries: communication failures and timeouts both become a COMException, and the
        /// session is not rebuilt here.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException com)
            {
                // Inside this catch block the name com refers to the caught exception, which hides
                // the channel field of the same name.
                throw new System.Runtime.InteropServices.COMException(com.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in through the current channel. p_data_in is stored in g_data_in before anything
        /// else, so InicializaServer can replay the same login later even if this attempt fails.
        /// p_data_in must be an object[]; any other type fails the cast and becomes a COMException.
        /// </summary>
        public int ProgramLogin(
                   /*I*/  object p_data_in,
                   /*I*/  out object p_data_out,
                   /*O*/  out string p_txtError
               )
        {
            try
            {
                g_data_in = p_data_in;
                object[] lp_indatos = (object[])p_data_in;
                object[] lp_outdatos;
                int r = com.ProgramLogin(lp_indatos, out lp_outdatos, out p_txtError);
                p_data_out = lp_outdatos;

                return r;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException com)
            {
                // A lost connection or timeout is not thrown. Instead the method returns 0, sets
                // p_data_out to the boxed integer 0 and puts the exception text in p_txtError.
                // Because InicializaServer only throws on a result of 1, in these cases it returns
                // without an exception.
                p_data_out = 0;
                p_txtError = com.Message;
                return 0;
            }
            catch(TimeoutException time)
            {
                p_data_out = 0;
                p_txtError = time.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }



        /// <summary>
        /// DBNull input is sent as the one-element array {""}; any other value must be an object[].
        /// Because that cast sits outside the try block, a wrong type leaves as
        /// InvalidCastException.
        /// </summary>
        public int Generic(
                              /*I*/  object pDataIN,
                              /*I*/  out object pDataOUT
                          )
        {
            object[] lp_DataIN;
            if (pDataIN is System.DBNull)
            {
                lp_DataIN = new object[1];
                lp_DataIN[0] = "";
            }
            else lp_DataIN = (object[])pDataIN;
               
            try
            {
                object[] lp_outdatos;
                int intValue = com.Generic(lp_DataIN, out lp_outdatos);
                pDataOUT = lp_outdatos;
                return intValue;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException com)
            {
                // Generic does not reconnect: communication failures and timeouts are both
                // reported as the type name followed by the inactivity Message.
                throw new System.Runtime.InteropServices.COMException(com.GetType().FullName + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time with no retry. From here on, the type name is
        /// separated from the message by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException com)
            {
                throw new System.Runtime.InteropServices.COMException(com.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the program code. Errors are mapped to COMException without reconnecting, as in
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException com)
            {
                throw new System.Runtime.InteropServices.COMException(com.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
            
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try block, so another type
        /// becomes a COMException whose text starts with System.InvalidCastException. The service's
        /// output array is returned in pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(
            /*I*/ object pArrPrograma , 
            /*I*/ string pStParams, 
            /*I*/ string pStTipUsua, 
            /*I*/ string pStCodUsua, 
            /*O*/ out object pDataOUT
            )
        {
            try
            {
                object[] lp_pArrPrograma = (object[])pArrPrograma;
                object[] lp_pDataOut;
                com.BuscarPathProgramaArreglo(lp_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lp_pDataOut);
                pDataOUT = lp_pDataOut;
                
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException com)
            {
                throw new System.Runtime.InteropServices.COMException(com.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts pDataIN to object[] and returns the service's integer result directly; there is no
        /// reconnect on failure.
        /// </summary>
        public int GenerarRMT(
            /*I*/ object pDataIN
            )
        {
            try
            {
                object[] lp_pDataIN = (object[])pDataIN;
                return com.GenerarRMT(lp_pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException com)
            {
                throw new System.Runtime.InteropServices.COMException(com.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same conversion and error mapping as GenerarRMT, but with no result.
        /// </summary>
        public void AsignaEmpresa(
            /*I*/ object pDataIN
            )
        {
            try
            {
                object[] lp_pDataIN = (object[])pDataIN;
                com.AsignaEmpresa(lp_pDataIN);
                
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException com)
            {
                throw new System.Runtime.InteropServices.COMException(com.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException time)
            {
                throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// Runs the request on the service and returns its result code, output array and error
        /// text. lp_inicio records the start time for the timeout check below.
        /// </summary>
        public int EjecutarSQL(
            /*I*/ object pDataIN,
            /*O*/ out object pDataOUT,
            /*O*/ out string pStError
            )
        {
            DateTime lp_inicio = DateTime.Now;
            try
            {
                object[] lp_pDataIN = (object[])pDataIN;
                object[] lp_pDataOut;
                int result = com.EjecutarSQL(lp_pDataIN, out lp_pDataOut, out pStError);
                pDataOUT = lp_pDataOut;
                return result;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new System.Runtime.InteropServices.COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After a communication failure the session is rebuilt and the request is sent
                // once more. pDataIN is cast again because the locals of the try block are out of
                // scope here.
                InicializaServer();

                object[] lp_pDataIN = (object[])pDataIN;
                object[] lp_pDataOut;
                
                int result = com.EjecutarSQL(lp_pDataIN, out lp_pDataOut, out pStError);
                pDataOUT = lp_pDataOut;
                return result;
            }
            catch (TimeoutException time)
            {
                // Vencido el plazo del canal, el servidor pudo ejecutar ya la sentencia: no se envía otra vez.
                // Antes del plazo es la sesión cerrada por el servidor (así la informa Mono): se reintenta.
                bool lp_vencido = DateTime.Now - lp_inicio >= ((System.ServiceModel.IContextChannel)com).OperationTimeout;
                // The session is rebuilt in both cases, before deciding whether to report or
                // resend. For example, with a 60 s limit a timeout at 61 s is reported, while one
                // at 5 s is resent.
                InicializaServer();
                if (lp_vencido) throw new System.Runtime.InteropServices.COMException(time.GetType().FullName + "  " + Message);

                object[] lp_pDataIN = (object[])pDataIN;
                object[] lp_pDataOut;
                
                int result = com.EjecutarSQL(lp_pDataIN, out lp_pDataOut, out pStError);
                pDataOUT = lp_pDataOut;
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Fixed inactivity text appended to the exception type name when a communication failure
        /// or timeout is reported, for example "System.TimeoutException  " followed by this text.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Rebuilds the session: it opens a new channel to the saved g_server and g_port, then
        /// calls ProgramLogin with the data kept from the last login. If Set_Appserver or
        /// ProgramLogin never ran, those saved values are null. A login result of 1 becomes a
        /// COMException carrying the server's error text; any other result is accepted and the
        /// caller goes on to retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);

        }

        /// <summary>
        /// Keeps the server and port for later reconnects and replaces com with the channel of a
        /// new ServiceWrapper, so every later call goes to that endpoint.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            g_server = server;
            g_port = port;
            
             com = new ServiceWrapper<IKGnPafexWCF>(server, port).Channel;
        }

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Session channel used by every forwarded call. It is null until Set_Appserver runs and is
        /// replaced on each reconnect. It is also cast to IContextChannel for OperationTimeout and
        /// to IClientChannel in Dispose.
        /// </summary>
        private KGnPafexBD.ServiceReference.IKGnPafexWCF com;
        /// <summary>
        /// Login input from the most recent ProgramLogin, replayed by InicializaServer.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; g_Txterror supplies the COMException text
        /// when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        private string g_server;
        private string g_port;

        #region IDisposable Members

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, so it is aborted. Otherwise Close
        /// ends the session normally. Nothing is done if Set_Appserver never created a channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
        #endregion
    }
}
