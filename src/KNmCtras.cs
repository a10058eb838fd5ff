/*
 * Exposes a session-based WCF service to COM clients. KNmCtras takes COM variant arguments,
 * reshapes them into the object[] forms the service contract expects, calls the one shared channel
 * in com, and turns each failure into a COMException. Set_Appserver must run first to build the
 * channel. ProgramLogin stores its input so that InicializaServer can later rebuild the channel
 * and log in again with the same data. Several members recover from a CommunicationException by
 * calling InicializaServer and repeating the call once, while the rest only report the error;
 * Dispose closes the channel, or aborts it when it is faulted or closing fails.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmCtrasBD
{
    /// <summary>
    /// COM clients create the class through this ProgId and call it through the dual interface
    /// built from its public members. Between calls it keeps one channel plus the host, port and
    /// input of the last login.
    /// </summary>
    [ComVisible(true), Guid("C2155988-1534-49CE-92E3-12F17A83F186"), ProgId("KNmCtrasBD.KNmCtras"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmCtras : IKNmCtras, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended right after the exception's type name on timeouts and, in several members, on
        /// communication failures. A timeout in AS_GetParams yields "System.TimeoutException"
        /// followed directly by this text, while the IKNmCtras members put two spaces between the
        /// two parts.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Stays null until Set_Appserver runs, so a member called earlier throws a
        /// NullReferenceException, which its general catch turns into a COMException.
        /// </summary>
        private KNmCtrasBD.ServiceReference.IKNmCtrasWCF com;
        /// <summary>
        /// Last input given to ProgramLogin, replayed by InicializaServer on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the records of the login that InicializaServer repeats; nothing else reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from the repeated login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;

        /// <summary>
        /// Host and port from the last Set_Appserver call, which InicializaServer reuses to rebuild
        /// the channel to the same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Leaves com null; Set_Appserver has to run before any service member.
        /// </summary>
        public KNmCtras()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then replays the stored login on it.
        /// Only a result of 1 is raised as a COMException. A ProgramLogin that hits a communication
        /// error or a timeout returns 0, so in that case this method returns normally and the
        /// caller's repeated call meets the failure itself.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(this.g_servidor ,this.g_puerto);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }
        //Procedimiento propio
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_servidor = valueA;
            this.g_puerto = valueB;
            // The service contract requires a session, so server-side state such as the login
            // belongs to this channel. Replacing it means logging in again. A faulted channel is
            // aborted to release it.
            if (com != null && ((IClientChannel)com).State == CommunicationState.Faulted)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<KNmCtrasBD.ServiceReference.IKNmCtrasWCF>(valueA, valueB).Channel;
            ((IClientChannel)com).Faulted += OnChannelFaulted;
        }

        /// <summary>
        /// Faulted channels are recovered in the members' CommunicationException branches through
        /// InicializaServer, not in this handler.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        #region Miembros de Midas.IAppServer

        /// <summary>
        /// Maps a null result to DBNull.Value, which COM interop passes as a null variant.
        /// FaultException derives from CommunicationException, so a fault reported by the server is
        /// caught first and is not resent. Only transport failures lead to the rebuild and resend.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // The resend runs inside this catch block, so any exception it raises leaves the
                // method without going through the later catch clauses.
                this.InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException e)
            {
                // The server may have applied the delta before the timeout, so it is not sent again.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// The contract takes Params as object[], so a single value is wrapped: Params = 5 is sent
        /// as {5}, and DBNull is sent as {""}. A null CommandText is sent as an empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] arrParams;
            if (Params is object[])
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The caller always gets Params back as an empty string, and values the server
                // returns through arrParams are not passed on.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException e)
            {
                // Unlike AS_ApplyUpdates, a timeout here also rebuilds the channel and repeats the
                // read once.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            // Data must be DBNull or an object[]. DBNull is sent as {""}. Any other value fails in
            // this cast, which sits before the try, so it surfaces as an InvalidCastException
            // rather than a COMException.
            if (!(Data is DBNull))
                arrData = (object[])Data;
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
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
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Like the other read members, a transport failure leads to one repeat on a
                // rebuilt channel and a re-run login.
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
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
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through unchanged, with no array conversion.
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
            catch (CommunicationException e)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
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
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A dropped connection is reported and not retried, so this method sends the
                // command at most once.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion Miembros de Midas.IAppServer

        #region Miembros de IKNmCtras
        /// <summary>
        /// Stores the input before the cast, so g_data_in is updated even when a non-array value
        /// makes the cast fail. A communication error or a timeout comes back as return value 0,
        /// with the error text and a boxed 0 in p_data_out, instead of an exception.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] w_data_in = (object[])p_data_in;
                object[] arrRecords = null;
                int result = com.ProgramLogin(w_data_in, out arrRecords, out p_txtError);
                p_data_out = arrRecords;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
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
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrDataIN;
            // DBNull becomes {""}. Any other value must be an object[], since this cast sits
            // before the try.
            if (pDataIN is DBNull)
            {
                arrDataIN = new object[1];
                arrDataIN[0] = "";
            }
            else
                arrDataIN = (object[])pDataIN;
            try
            {
                object[] arrRecords = null;
                int result = com.Generic(arrDataIN, out arrRecords);
                pDataOUT = arrRecords;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A lost connection is reported with the inactivity message and is not retried.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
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
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Communication failures and timeouts produce the same message here, and neither
                // one rebuilds the channel.
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
                // The cast is inside the try, so a non-array value becomes a COMException whose
                // text starts with the InvalidCastException type name.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] arrRecords = null;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrRecords);
                pDataOUT = arrRecords;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
                // pDataIN must be an object[]; the service's integer result is returned unchanged.
                object[] arrDataIN = (object[])pDataIN;
                return com.GenerarRMT(arrDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
                object[] arrDataIN = (object[])pDataIN;
                com.AsignaEmpresa(arrDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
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
                object[] arrDataIN = (object[])pDataIN;
                object[] arrDataOUT;
                int result = com.EjecutarSQL(arrDataIN, out arrDataOUT, out pStError);
                pDataOUT = arrDataOUT;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                this.InicializaServer();
                // The array cast in the try block is out of scope here, so the input is cast again
                // for the repeated call on the rebuilt channel.
                object[] arrDataIN = (object[])pDataIN;
                object[] arrDataOUT;
                int result = com.EjecutarSQL(arrDataIN, out arrDataOUT, out pStError);
                pDataOUT = arrDataOUT;
                return result;
            }
            catch (TimeoutException e)
            {
                // The server may have run the statement before the timeout, so it is not run again.
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion Miembros de IKNmCtras

        /// <summary>
        /// Does nothing when Set_Appserver never ran, since com is still null then.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel cannot be closed gracefully, so it is only aborted.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                {
                    // Close also throws when the server can't be reached, and the channel is then aborted.
                    try
                    {
                        ((IClientChannel)com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                }
            }
        }
    }
}
