/*
 * Exposes a WCF service to COM clients. Each public method casts the COM-style object arguments to
 * the arrays the service proxy expects, calls the channel held in com, and reports failures as
 * COMException. Set_Appserver must run first, since it creates the channel that every other call
 * uses. ProgramLogin records its input so that InicializaServer can rebuild the channel and replay
 * that login when a call meets a CommunicationException, and several methods then retry the call
 * once. Each method handles fault, communication and timeout errors in its own way, and timeout
 * text joins the exception type name to the fixed Message string.
 */
namespace KNmProacBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KactusDiscovery;
    using KNmProacBD.ServiceReference;

    /// <summary>
    /// Registered for COM under a fixed GUID and ProgID. AutoDual gives COM clients a dual class
    /// interface over the public members, which join the IKNmProac operations with the
    /// Midas.IAppServer provider calls.
    /// </summary>
    [ComVisible(true)]
    [Guid("4F72B91A-80C0-46BD-8B1D-C6B25DA82E77")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmProacBD.KNmProac")]
    public class KNmProac : IKNmProac, Midas.IAppServer, IDisposable
    {

        #region Variables Globales

        /// <summary>
        /// Replaced on each Set_Appserver call, which aborts the previous channel; Dispose closes
        /// the current one.
        /// </summary>
        IProacWcfService com;
        /// <summary>
        /// Input of the most recent ProgramLogin call. It is stored before the service is
        /// contacted, so InicializaServer can resend it after a reconnect. It is null until
        /// ProgramLogin has been called.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output array of the login replayed by InicializaServer.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from the replayed login, which becomes the COMException message when that
        /// login returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, which InicializaServer reuses to build
        /// a fresh channel.
        /// </summary>
        string g_servidor;
        string g_puerto;
        /// <summary>
        /// Appended after the exception type name when a timeout, and in some methods a
        /// communication failure, is reported. For example, a timeout becomes
        /// "System.TimeoutException" followed by this text, either directly or after two spaces
        /// depending on the method.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion Variables Globales

        /// <summary>
        /// Rebuilds the channel with the stored server and port, then replays the stored login.
        /// Only a return value of 1 counts as failure here. A replayed login whose own
        /// communication or timeout error comes back as 0 therefore lets the calling method go on
        /// to its retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// Must be called before any other member, because it creates the channel they all use.
        /// Calling it again replaces the channel for every later call.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            this.g_servidor = servidor;
            this.g_puerto = puerto;
            // The old channel is aborted rather than closed, which ends it at once, even if it is
            // faulted.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IProacWcfService>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close throws on a faulted channel, so a faulted one is aborted instead. The com field is
        /// not cleared, so later calls on this object would reach the closed channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                var commObj = com as IClientChannel;

                if (commObj.State == CommunicationState.Faulted)
                {
                    commObj.Abort();
                }
                else
                {
                    commObj.Close();
                }
            }

        }

        #region IAppServer Members

        /// <summary>
        /// Sends a delta of changes to the provider. A null reply becomes DBNull.Value, so a COM
        /// caller receives a Null variant rather than an Empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object oAS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (oAS_ApplyUpdates == null) ? DBNull.Value : oAS_ApplyUpdates;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // before the next one. Otherwise a service-side fault would trigger a reconnect
                // and a resend.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside a catch block. An exception it throws is not caught by the
                // sibling clauses, so it reaches the caller unwrapped, not converted as on the
                // other paths.
                InicializaServer();
                object oAS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (oAS_ApplyUpdates == null) ? DBNull.Value : oAS_ApplyUpdates;
            }
            catch (System.TimeoutException timeout)
            {
                // The request may have reached the service before timing out, so the session is
                // rebuilt but the update is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other error, including a NullReferenceException when Set_Appserver was never
                // called, is reported as the type name followed directly by the message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Fetches records from the provider. On success the ref Params handed back to the caller
        /// is an empty string, not the service's parameter output.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull parameters are replaced by an empty string, which the next step wraps, so the
            // service receives {""} in that case.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] Param;
            // The service takes an array. An object[] goes through as it is, and any other value
            // is wrapped, so Params = 5 becomes {5}.
            if (Params is object[] && !(Params is DBNull))
            {
                Param = (object[])Params;
            }
            else
            {
                Param = new object[1];
                Param[0] = Params;
            }
            try
            {
                object oAS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                Params = "";
                return oAS_GetRecords;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object oAS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                Params = "";
                return oAS_GetRecords;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other timeout handlers, this one rebuilds the session and repeats the
                // read once.
                InicializaServer();
                object oAS_GetRecords = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                Params = "";
                return oAS_GetRecords;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data is cast to object[] before the try. A value of another type therefore raises
        /// InvalidCastException to the caller without COMException conversion. Null passes through
        /// as a null array, and DBNull becomes {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Param;
            if (!(Data is DBNull))
            {
                Param = (object[])Data;
            }
            else
            {
                Param = new object[1];
                Param[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Param);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once. A timeout, by contrast, is reported without a
                // retry.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Param);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single reconnect-and-retry as AS_DataRequest. Its outcome reaches the
                // caller unwrapped, as described in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects with the replayed login and asks for the parameters once more.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and RequestType pass to the service unchanged, and recovery matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException communicationException)
            {
                // Unlike the other IAppServer calls, a communication failure here is not retried;
                // it is reported with only its own message.
                throw new System.Runtime.InteropServices.COMException(communicationException.Message);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion IAppServer Members

        #region IKNmProac Members

        /// <summary>
        /// Logs in to the service and returns the service's code, with p_txtError carrying its
        /// error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a failed login becomes the input that later
                // reconnects replay.
                g_data_in = p_data_in;
                object[] pDataOUT;
                // The cast is inside the try, so a non-array input surfaces as a COMException that
                // carries only the cast error's message.
                int iProgramLogin = com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return iProgramLogin;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException communicationException)
            {
                // Transport failures are not thrown. The caller gets 0, a boxed 0 as output and
                // the exception message as error text, so a 0 alone does not show that the service
                // was reached.
                p_data_out = 0;
                p_txtError = communicationException.Message;
                return 0;
            }
            catch (TimeoutException timeout)
            {
                p_data_out = 0;
                p_txtError = timeout.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}. Any other value is cast to object[] before the try, so a
        /// wrong type escapes as InvalidCastException. Communication failures are reported, not
        /// retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pArrDatoIN;
            if (pDataIN is DBNull)
            {
                pArrDatoIN = new object[1];
                pArrDatoIN[0] = ("");
            }
            else
            {
                pArrDatoIN = (object[])pDataIN;
            }
            try
            {
                object[] pArrDatoOUT;
                int iGeneric = com.Generic(pArrDatoIN, out pArrDatoOUT);
                pDataOUT = pArrDatoOUT;
                return iGeneric;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            } 
            catch (CommunicationException communicationException)
            {
                throw new System.Runtime.InteropServices.COMException(communicationException.GetType().FullName + Message);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's date. Errors read as type name, two spaces, then text; for
        /// example, "System.TimeoutException  " is followed by Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new System.Runtime.InteropServices.COMException(communicationException.GetType().FullName
                    + "  " + this.Message);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName
                    + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName
                    + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the program code unchanged and tries no reconnect on failure. A dropped channel
        /// stays dropped until Set_Appserver runs or a retrying method rebuilds it.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new System.Runtime.InteropServices.COMException(communicationException.GetType().FullName
                    + "  " + this.Message);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName
                    + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName
                    + "  " + e.Message);
            }
        }

        /// <summary>
        /// The program array is cast inside the try, so a wrong type becomes a COMException. The
        /// output array is handed back as a plain object for COM.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                object[] pArrOUT;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pArrOUT);
                pDataOUT = pArrOUT;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException communicationException)
            {

                throw new System.Runtime.InteropServices.COMException(communicationException.GetType().FullName
                    + "  " + this.Message);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName
                    + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName
                    + "  " + e.Message);
            }

        }
        /// <summary>
        /// Returns the service's integer result. Input handling and error text follow
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new System.Runtime.InteropServices.COMException(communicationException.GetType().FullName
                    + "  " + this.Message);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName
                    + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName
                    + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the input array and returns nothing. Failures are reported without a reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new System.Runtime.InteropServices.COMException(communicationException.GetType().FullName
                    + "  " + this.Message);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName
                    + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName
                    + "  " + e.Message);
            }
        }

        /// <summary>
        /// Passes the input array to the service, and pStError carries the service's own error
        /// text. A communication failure reconnects and sends the input once more.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pArrDatoOUT;
                int iEjecutarSQL = com.EjecutarSQL((object[])pDataIN, out pArrDatoOUT, out pStError);
                pDataOUT = pArrDatoOUT;
                return iEjecutarSQL;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pArrDatoOUT;
                int iEjecutarSQL = com.EjecutarSQL((object[])pDataIN, out pArrDatoOUT, out pStError);
                pDataOUT = pArrDatoOUT;
                return iEjecutarSQL;
            }
            catch (System.TimeoutException timeout)
            {
                // As in AS_ApplyUpdates, the statement is not sent again after a timeout.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName
                    + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName
                    + "  " + e.Message);
            }
        }

        /// <summary>
        /// Calls a service function by name with the input array. Unlike EjecutarSQL, a
        /// communication failure is reported here rather than retried.
        /// </summary>
        public int ExecRemoteFunction(string FunctionName, object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pArrDataOut;
                int iExecRemoteFunction = com.ExecRemoteFunction(FunctionName, (object[])pDataIn, out pArrDataOut, out pStError);
                pDataOut = pArrDataOut;
                return iExecRemoteFunction;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException communicationException)
            {
                throw new System.Runtime.InteropServices.COMException(communicationException.GetType().FullName
                    + "  " + this.Message);
            }
            catch (System.TimeoutException timeout)
            {
                throw new System.Runtime.InteropServices.COMException(timeout.GetType().FullName
                    + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName
                    + "  " + e.Message);
            }
        }

        #endregion IKNmProac Members
    }
}
