/*
 * Exposes a remote application service to COM clients: each public method forwards its arguments
 * to a WCF channel and turns WCF errors into COMException. Set_Appserver builds the channel from a
 * server and service name and keeps both, and ProgramLogin keeps its input, so that
 * InicializaServer can later rebuild the channel and replay the login. When a call fails with a
 * CommunicationException, and in a few methods also with a TimeoutException, the proxy reconnects
 * that way and repeats the call once; other methods only report the failure. Set_Appserver must
 * run before any other call, and Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KactusBridge.ServiceReference;
using Midas;

namespace KactusBridge
{
    /// <summary>
    /// COM interface for the members beyond the provider calls; the Guid fixes the interface
    /// identity COM clients bind to, so changing it gives them a different interface.
    /// </summary>
    [Guid("B8E9681A-C806-4917-B092-142516A93001")]
    [ComVisible(true)]
    public interface IAppServerProxy
    {
        /// <summary>
        /// Must be called first: it builds the channel every other member uses and records the
        /// server and service names for later reconnects.
        /// </summary>
        void Set_Appserver(string servidor, string servicio);

        /// <summary>
        /// Returns the service's result code. A return of 1 is treated as a failed login when
        /// reconnecting, and 0 comes back with the error text when the service cannot be reached.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        ///     Genera un metodo generico si es necesario ejecutar algo que no este programado en WCF.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        ///     Retorna la fecha del servidor.
        /// </summary>
        DateTime BuscarFechaServidor();

        /// <summary>
        ///     Busca las salidas relacionadas a la bd relacionada al programa codigo pasado.
        /// </summary>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Sends the program array with the parameter, user type and user code strings and returns
        /// the service's output array; pArrPrograma must be an object[].
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out object pDataOUT);

        /// <summary>
        ///     Genera el numero del RMT.
        /// </summary>
        int GenerarRMT(object pDataIN);

        /// <summary>
        ///     Asigno empresa para empresa seleccionadas.
        /// </summary>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        ///     Ejectuta las ordenes Sql pasadas en un array.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// COM-creatable class registered under the ProgId and Guid below; AutoDual also exposes its
    /// public members through a generated dual interface. It serves the provider calls of
    /// IAppServer and the members of IAppServerProxy over one shared channel.
    /// </summary>
    [ComVisible(true)]
    [Guid("79E6809A-8DD8-4938-8881-07EDFB0D5E1C")]
    [ProgId("KNmIcsdcBD.KNmIcsdc")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AppServerProxy : IAppServerProxy, IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name when a call gives up on a timeout or, in some
        /// methods, a communication error; it tells the user the inactivity time was exceeded and
        /// to sign in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel to the service. It is null until Set_Appserver runs and is replaced on every
        /// reconnect; a call made before that fails with NullReferenceException, which the
        /// catch-all clauses turn into COMException.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Last input passed to ProgramLogin, which a reconnect replays.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text of the most recent login, overwritten by each replay in
        /// InicializaServer; the error text becomes the exception message when a replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and service names kept so InicializaServer can rebuild the channel for the same
        /// endpoint.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        /// <summary>
        /// Leaves the proxy without a channel; COM creates instances through this parameterless
        /// constructor, so Set_Appserver has to be called next.
        /// </summary>
        public AppServerProxy()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored input. Only a result of 1 throws;
        /// ProgramLogin returns 0 on communication errors and timeouts, so a replay that cannot
        /// reach the server still lets the caller's retry go ahead on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            var value = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (value == 1) throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string servidor, string servicio)
        {
            g_servidor = servidor;
            g_servicio = servicio;
            var sw = new ServiceWrapper<IAppServerService>(servidor, servicio);
            com = sw.Channel;
        }

        /// <summary>
        /// Sends the delta to the named provider and returns the service's result; both a
        /// communication error and a timeout trigger one reconnect and retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its clause must stay first;
            // otherwise errors reported by the service would cause a reconnect instead of reaching
            // the caller.
            try
            {
                var data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM interop hands to the client
                // as a Null variant rather than Empty.
                if (data == null) return DBNull.Value;
                return data;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so an exception it throws is not caught
                // by the sibling clauses below and escapes unwrapped; there is no second retry.
                InicializaServer();
                var data2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data2 == null) return DBNull.Value;
                return data2;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var data3 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data3 == null) return DBNull.Value;
                return data3;
            }
            catch (Exception ex)
            {
                // The type name is prefixed with no separator: an InvalidCastException with
                // message "x" yields "System.InvalidCastExceptionx".
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches records from the named provider after normalizing the COM arguments into what
        /// the channel expects; retries once after communication errors and timeouts.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // Params is coerced into an array: DBNull becomes {""}, an object[] is passed as is,
            // and any other value, including null, is wrapped in a one-element array, so 5 becomes
            // {5}.
            if (Params is DBNull) Params = "";
            object[] aParams;
            if (Params is object[])
                aParams = (object[]) Params;
            else
                aParams = new[] {Params};
            try
            {
                var data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams,
                    ref OwnerData);
                // Whatever the service writes back into aParams is discarded; on success the
                // caller's Params always comes back as an empty string.
                Params = "";
                return data;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var data2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams,
                    ref OwnerData);
                Params = "";
                return data2;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var data3 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams,
                    ref OwnerData);
                Params = "";
                return data3;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards a data request; a communication error triggers one reconnect and retry, but a
        /// timeout is reported with the inactivity message and no retry.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aData;
            // This cast is outside the try block, so a non-array Data reaches the caller as
            // InvalidCastException rather than COMException; null passes through as a null array.
            if (!(Data is DBNull)) aData = (object[]) Data;
            else aData = new object[] {""};
            try
            {
                return com.AS_DataRequest(ProviderName, aData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, aData);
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

        /// <summary>
        /// Same error handling as AS_DataRequest: reconnect and retry on a communication error,
        /// inactivity message on a timeout.
        /// </summary>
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

        /// <summary>
        /// Returns the provider's parameters, with the same reconnect-on-communication-error
        /// handling as AS_DataRequest.
        /// </summary>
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

        /// <summary>
        /// Sends a row request to the provider, with the same reconnect-on-communication-error
        /// handling as AS_DataRequest.
        /// </summary>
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

        /// <summary>
        /// Unlike the other provider calls, never reconnects: a communication error is passed on
        /// with its own message and a timeout with the inactivity message.
        /// </summary>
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

        /// <summary>
        /// Communication errors and timeouts do not throw here: they return 0, set the output to
        /// the boxed integer 0 and pass the exception message as the error text, which is what lets
        /// InicializaServer continue.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so the latest input is the one replayed on
                // reconnect even when this login fails.
                g_data_in = p_data_in;
                var datain = (object[]) p_data_in;
                object[] dataout;
                var rs = com.ProgramLogin(datain, out dataout, out p_txtError);
                p_data_out = dataout;
                return rs;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // Also covers a non-array input failing the cast, reported with the message only,
                // without the type name used elsewhere.
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Passes an input array to the service's generic operation; never reconnects, and both
        /// communication errors and timeouts report the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datain;
            // DBNull becomes {""}; any other non-array value fails the cast, which is outside the
            // try block and so reaches the caller as InvalidCastException.
            if (pDataIN is DBNull)
                datain = new object[] {""};
            else
                datain = (object[]) pDataIN;

            try
            {
                object[] dataout;
                var rs = com.Generic(datain, out dataout);
                pDataOUT = dataout;
                return rs;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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

        /// <summary>
        /// From here on, error messages put two spaces between the type name and the text, and
        /// neither communication errors nor timeouts trigger a reconnect.
        /// </summary>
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

        /// <summary>
        /// The cast is inside the try, so a non-array argument arrives as a COMException naming
        /// InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT)
        {
            try
            {
                var arrPrograma = (object[]) pArrPrograma;
                object[] dataout;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataout);
                pDataOUT = dataout;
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

        /// <summary>
        /// Returns the number the service generates from the input array, which must be an
        /// object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                var datain = (object[]) pDataIN;
                return com.GenerarRMT(datain);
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

        /// <summary>
        /// The input must be an object[]; nothing is returned, so success is known only by the
        /// absence of a COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                var datain = (object[]) pDataIN;
                com.AsignaEmpresa(datain);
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

        /// <summary>
        /// Sends an array of SQL statements and returns the service's code, output array and error
        /// text; like AS_GetRecords it reconnects and retries once on both communication errors and
        /// timeouts.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var datain = (object[]) pDataIN;
                object[] dataout;
                var rs = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return rs;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var datain2 = (object[]) pDataIN;
                object[] dataout2;
                var rs2 = com.EjecutarSQL(datain2, out dataout2, out pStError);
                pDataOUT = dataout2;
                return rs2;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var datain3 = (object[]) pDataIN;
                object[] dataout3;
                var rs3 = com.EjecutarSQL(datain3, out dataout3, out pStError);
                pDataOUT = dataout3;
                return rs3;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region IDisposable Members

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the channel: a faulted channel is aborted because closing one in that state
        /// throws, and any other is closed gracefully. Nothing happens if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel) com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel) com).Abort();
                }
                else
                {
                    ((ICommunicationObject) com).Close();
                }
        }

        #endregion
    }
}
