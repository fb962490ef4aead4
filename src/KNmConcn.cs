/*
 * Exposes a remote service to COM callers by forwarding each public method over the WCF channel
 * held in com. Each method first converts COM-style values such as DBNull or a boxed array into
 * the object[] shapes the contract expects. It then turns service and channel failures into
 * COMException. Set_Appserver must be called first because it creates the channel, and
 * ProgramLogin should follow because the login input it stores is replayed whenever the channel is
 * rebuilt. On a lost connection, the provider-style AS_ methods other than AS_Execute, and
 * EjecutarSQL, call InicializaServer to reconnect and log in again, then repeat the call once; the
 * remaining methods only report the failure. Dispose closes the channel, or aborts it if it has
 * faulted.
 */
using System;
using System.Runtime.InteropServices;
using KNmConcnBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmConcnBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("4758495E-AF15-40BC-BDBA-109E80A78C72")]
    [ProgId("KNmConcnBD.KNmConcn")]
    public class KNmConcn : Midas.IAppServer, IDisposable, IKNmConcn
    {
        /// <summary>
        /// Null until Set_Appserver runs; a call made before then throws NullReferenceException
        /// inside the try, which the general catch wraps as a COMException.
        /// </summary>
        IBridgeWcfService com;

        /// <summary>
        /// Login input last passed to ProgramLogin, kept so InicializaServer can log in again with
        /// the same data after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; only g_Txterror is read afterwards, as the
        /// text of the COMException thrown when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver so a reconnect reuses the same endpoint and service name.
        /// </summary>
        string g_serverAddress;
        string g_serviceName;
        /// <summary>
        /// Appended to the exception type name when a call times out or loses its connection
        /// without retrying; it tells the user the idle time was exceeded and to log in again.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        /// <summary>
        /// A null result is returned as DBNull.Value so the COM caller gets a null variant instead
        /// of a null reference. Both CommunicationException and TimeoutException trigger one
        /// reconnect and one repeat, and an exception from the repeat leaves this method unwrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // The FaultException catch must stay ahead of the CommunicationException catch in
            // every method here, since FaultException derives from it; swapping them would send
            // service faults into the reconnect path.
            try
            {                
                var t = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (t == null)
                {
                    return DBNull.Value;
                }
                return t;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var t = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (t == null)
                {
                    return DBNull.Value;
                }
                return t;
            }
            catch(TimeoutException)
            {
                InicializaServer();
                var t = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (t == null)
                {
                    return DBNull.Value;
                }
                return t;
            }
            catch (Exception e)
            {
                // The type name is joined to the message with no separator, so a failed cast
                // yields "System.InvalidCastException" followed directly by its text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Params is sent as an array. For example, DBNull becomes { "" }, a scalar 5 becomes { 5
        /// }, and an existing object[] is sent as is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            object[] OParams;
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            if (Params is object[])
            {
                OParams = (object[])Params;
            }
            else
            {
                OParams = new object[] { Params };
            }

            try
            {
                var t = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref OParams, ref OwnerData);
                // Params is reset to an empty string after success, so any changes the server made
                // to OParams are not passed back to the caller.
                Params = "";
                return t;
    
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var t = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref OParams, ref OwnerData);
                Params = "";
                return t;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var t = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref OParams, ref OwnerData);
                Params = "";
                return t;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Any non-DBNull Data must be an object[]; the cast runs before the try, so another type
        /// throws InvalidCastException directly instead of a COMException. Only
        /// CommunicationException reconnects, and a timeout is reported with the idle-time message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] OData;
            if (!(Data is DBNull))
            {
                OData = (object[])Data;
            }
            else
            {
                OData = new object[] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, OData);         
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, OData);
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
        /// Same pattern as AS_DataRequest: one reconnect and repeat on CommunicationException,
        /// while a timeout becomes a COMException carrying the idle-time message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                 return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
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

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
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
        /// No failure is retried here; a lost connection is reported with the exception's own
        /// message rather than the idle-time text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException d)
            {
                throw new COMException(d.Message);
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
        /// The two values are kept so InicializaServer can rebuild the channel with the same
        /// arguments. The previous channel, often faulted by then, is aborted once the new one exists.
        /// </summary>
        public void Set_Appserver(string serverAddress,string serviceName)
        {
            g_serverAddress = serverAddress;
            g_serviceName = serviceName;
            var wrapper = new ServiceWrapper<IBridgeWcfService>(serverAddress, serviceName);
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = wrapper.Channel;
        }

        /// <summary>
        /// Called only from catch blocks, so any exception it throws replaces the original one. A
        /// login that itself fails with CommunicationException or TimeoutException returns 0 from
        /// ProgramLogin, so nothing is thrown here and the caller's repeated call still runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_serverAddress, g_serviceName);

            // A result of 1 is treated as a refused login, and the server's error text becomes the
            // COMException message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A faulted channel has to be aborted because Close on a faulted WCF channel throws; a
        /// healthy channel is closed so the session ends gracefully.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
        /// <summary>
        /// The input is stored before the remote call, so even a failed login's data is replayed on
        /// the next reconnect. The input must be an object[]; a failed cast inside the try is
        /// wrapped as COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataOUT2;
                var Result = com.ProgramLogin((object[])p_data_in, out pDataOUT2, out p_txtError);
                p_data_out = pDataOUT2;

                return Result;

            }
            catch (FaultException MF)
            {
                throw new COMException(MF.Message);
            }
            catch (CommunicationException MC)
            {
                // Connection and timeout failures do not throw; the caller gets 0, a boxed 0 as
                // output and the exception text as the error.
                p_data_out = 0;
                p_txtError = MC.Message;
                return 0;
            }
            catch (TimeoutException MC)
            {
                p_data_out = 0;
                p_txtError = MC.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as { "" }. The cast of any other value runs before the try, so a
        /// non-array throws InvalidCastException unwrapped. No failure here triggers a reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN2;
            if (pDataIN is DBNull)
            {
                pDataIN2 = new object[1] { "" };
            }
            else
            {
                pDataIN2 = (object[])pDataIN;
            }


            try
            {
                object[] pDataOUT2;
                var Result = com.Generic(pDataIN2, out pDataOUT2);
                pDataOUT = pDataOUT2;
                return Result;

            }
            catch (FaultException MF)
            {
                throw new COMException(MF.Message);
            }
            catch (CommunicationException CO)
            {
                throw new COMException(CO.GetType().FullName + Message);
            }
            catch (TimeoutException CO)
            {
                throw new COMException(CO.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Every failure becomes a COMException; from here on, type name and message are separated
        /// by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException MF)
            {
                throw new COMException(MF.Message);
            }
            catch (CommunicationException CO)
            {
                throw new COMException(CO.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException TI)
            {
                throw new COMException(TI.GetType().FullName + "  " + Message);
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
            catch (FaultException MF)
            {
                throw new COMException(MF.Message);
            }
            catch (CommunicationException CO)
            {
                throw new COMException(CO.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException CO)
            {
                throw new COMException(CO.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The array cast runs inside the try, so a wrong argument type becomes a COMException
        /// naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT2;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);
                pDataOUT = pDataOUT2;

            }
            catch (FaultException MF)
            {
                throw new COMException(MF.Message);
            }
            catch (CommunicationException CO)
            {
                throw new COMException(CO.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException CO)
            {
                throw new COMException(CO.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; like AsignaEmpresa, it has no reconnect
        /// path.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException MF)
            {
                throw new COMException(MF.Message);
            }
            catch (CommunicationException CO)
            {
                throw new COMException(CO.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException CO)
            {
                throw new COMException(CO.GetType().FullName + "  " + Message);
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
            catch (FaultException MF)
            {
                throw new COMException(MF.Message);
            }
            catch (CommunicationException CO)
            {
                throw new COMException(CO.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException CO)
            {
                throw new COMException(CO.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// This is the one method outside the AS_ group that reconnects. Both
        /// CommunicationException and TimeoutException lead to InicializaServer and a single
        /// repeat, and an exception from the repeat is not wrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT2;
                int iResult = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return iResult;
            }
            catch (FaultException MF)
            {
                throw new COMException(MF.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pDataOUT2;
                int iResult = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return iResult;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDataOUT2;
                int iResult = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return iResult;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
    }
}
