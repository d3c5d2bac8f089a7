/*
 * Exposes a COM object whose methods forward each call to a WCF service channel. Variant arguments
 * are turned into the object[] the service contract expects, and service errors are turned into
 * COMException. Set_Appserver must run first, because it builds the channel held in com and stores
 * the two connection values. ProgramLogin stores its input so that InicializaServer can rebuild
 * the channel and log in again after a communication failure. AS_ApplyUpdates, AS_GetRecords and
 * EjecutarSQL then retry once after a communication failure or timeout. AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest retry once after a communication failure
 * only. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KNmReproBD.ServiceReference;
using Midas;

namespace KNmReproBD
{
    /// <summary>
    /// COM contract for the application-specific operations; the fixed Guid keeps the interface
    /// identity stable for COM clients that bind to it.
    /// </summary>
    [ComVisible(true)]
    [Guid("9C17F026-C89B-42FA-96A7-9E59198BA6A1")]
    public interface IKNmRepro
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua,
            out object pDataOUT);

        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual makes COM generate a class interface covering all public members, so both the
    /// IKNmRepro methods and the IAppServer methods are reachable from early-bound and late-bound
    /// COM clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("7FC9836C-EDDD-44D3-B45D-3EA5F2047390")]
    [ProgId("KNmReproBD.KNmRepro")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmRepro : IKNmRepro, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so every forwarding method depends on that call coming
        /// first; InicializaServer replaces it with a new channel.
        /// </summary>
        private IKNmReproWCF com;
        /// <summary>
        /// Last input given to ProgramLogin, replayed by InicializaServer to open a new session
        /// with the same credentials data.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the output of the replayed login in InicializaServer; only g_Txterror is read,
        /// as the exception text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection values kept from Set_Appserver so InicializaServer can build an equivalent
        /// channel without the client's help.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Appended after the exception type name when a call cannot go on because of a
        /// communication failure or timeout; the text tells the user the inactivity time was
        /// exceeded and to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        public KNmRepro()
        {
        }
        #region "Autenticación"
        // Esta función permite revalidar la autenticación de un usuario 
        // en caso de que su sesión en el servidor se haya perdido
        private void InicializaServer()
        {
            // A new channel is built first, because the contract requires a session, so a fresh
            // channel starts a fresh server session that needs the login replayed. ProgramLogin
            // returns 0 on a communication failure or timeout, so only an explicit rc of 1 from
            // the service stops the retry here with its error text.
            Set_Appserver(g_valueA, g_valueB);
            var rc = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (rc == 1) throw new COMException(g_Txterror);
        }
        #endregion
        // esta clase no requiere que cambie
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Each call creates a new channel from the two values and overwrites com.
            com = new KactusDiscovery.ServiceWrapper<IKNmReproWCF>(valueA, valueB).Channel;
            
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }
        #region "AppServer"
        // Esta libreria de COM+ se encarga de traducir el llamado
        // de cliente a las condiciones WCF necesario para comunicar
        // el cliente con el servidor.
        // Como ejemplo se refleja un método de AppServer que es utilizado para obtener 
        // registros en ADO y retornarlos a las aplicaciones para que este los 
        // asocie a su datadriver. Adicionamente se adapta un metodo que permite al cliente 
        // invocar directamente sentencias SQL
        //
        // esta función permite guardar los datos enviados por el cliente 
        // en la base de datos. Esta función no requiere accion de ningun usuario
        // ya que su funcionamiento está asociado directamente con la 
        // función de login.
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            try
            {
                // A null result is returned as DBNull.Value so the COM client receives a Null
                // variant rather than an Empty one.
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // This clause must stay before the CommunicationException one, because
                // FaultException derives from CommunicationException. Otherwise a server-side
                // fault would trigger a relogin and a second attempt of the same update.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Recover the session and repeat the call once. This retry sits inside the catch
                // block, so an exception from it is not handled by the clauses below and reaches
                // the caller as is.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (TimeoutException)
            {
                // Timeouts are treated like lost sessions here: relogin, then one more attempt.
                InicializaServer();
                var result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (Exception ex)
            {
                // The type name is joined to the message with no separator, for example
                // "System.InvalidCastException" followed directly by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        // esta función es utilizada directamente por DataProviders que requieren
        // Obtener registros de la base de datos.
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object Params, ref object OwnerData)
        {
            // The service receives an empty string instead of null.
            if (CommandText == null)
                CommandText = "";

            // A Null variant becomes "" so it is wrapped below as a one-element array { "" }.
            if (Params is DBNull)
                Params = "";

            object[] objParams;
            // An incoming variant array is passed through unchanged. Any single value is wrapped,
            // so Params = 5 is sent as { 5 }, because the contract takes object[].
            if (Params is object[] && !(Params is DBNull))
                objParams = (object[]) Params;
            else
            {
                objParams = new object[1];
                objParams[0] = Params;
            }
            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams,
                    ref OwnerData);
                // After the call the ref Params seen by the COM client is set to an empty string.
                // Any array the service wrote back into objParams is not returned.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams,
                    ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams,
                    ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        // Envía una solicitud simple
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objData;
            // Data must already be a variant array unless it is Null, in which case { "" } is
            // sent. The cast sits outside the try block, so a wrong type reaches the client
            // without the COMException wrapping.
            if (!(Data is DBNull))
                objData = (Object[]) Data;
            else
            {
                objData = new object[1];
                objData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Only a communication failure is retried here; a timeout goes to the clause below
                // and is not retried.
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException ex)
            {
                // Timeouts report the inactivity message instead of the exception's own text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        //  retorna los providernames conectados al appserver
        public object AS_GetProviderNames()
        {
            try
            {
                // Same recovery pattern as AS_DataRequest: one relogin and retry on a
                // communication failure, and a session-expired message on a timeout.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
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
                throw new COMException(ex.GetType().FullName + ex.Message
                    );
            }
        }


        // retorna los parametros de una conexion especificada
        
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref to the service, so any value the service writes into
                // it reaches the COM client.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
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

        //  f_idRegistro de un registro de la base de datos
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded as the original variant without array conversion, unlike Data
                // in AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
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
                throw new COMException(ex.GetType().FullName + ex.Message)
                    ;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Unlike the other AppServer methods, no relogin is tried here; a communication
                // failure becomes a COMException carrying its own message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message)
                    ;
            }
        }
        #endregion
        #region "Conexion"
         // Esta Función es la encargada de revalidar y verificar  errores 
         // de comunicación o de autenticación de los usuarios

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so InicializaServer replays this input even
                // when this login fails.
                g_data_in = p_data_in;

                // The login data must be a variant array; any other type raises
                // InvalidCastException, reported below as a COMException.
                var pDataIN = (object[]) p_data_in;

               
                object[] dataOut;
                var rc = com.ProgramLogin(pDataIN, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return rc;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures and timeouts do not throw. The method returns 0 with
                // p_data_out set to 0 and the error text in p_txtError, which lets
                // InicializaServer go on to its retry.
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
                // Unlike the other methods, only the message is reported here, without the
                // exception type name.
                throw new COMException(ex.Message)
                    ;
            }
        }

        #endregion

        #region "Aplicacion"
        // esta función permite enviar una peticion con 
        // un DataSet(Variant Array) de entrada y
        // retornar un dataset salida (variant array)
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pIn;
            // A Null variant is sent as { "" }; anything else must be a variant array.
            if (pDataIN is DBNull)
            {
                pIn = new object[1];
                pIn[0] = "";
            }
            else
            {
                pIn = (object[]) pDataIN;
            }
            try
            {
                object[] pOut;
                var rc = com.Generic(pIn, out pOut);
                pDataOUT = pOut;
                return rc;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic has no relogin. A communication failure and a timeout both produce the
                // type name followed by the inactivity message.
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
                // Returns the server's date and time. Errors below join the type name and text
                // with two spaces.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message)
                    ;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message)
                    ;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message)
                    ;
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // No retry; all failures become COMException, with the inactivity message for
                // communication failures and timeouts.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message)
                    ;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message)
                    ;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message)
                    ;
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The program array must be a variant array; the service fills pOut, which is
                // handed back as the out variant.
                var arrPrograma = (object[]) pArrPrograma;
                object[] pOut;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out pOut);
                pDataOUT = pOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message)
                    ;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message)
                    ;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message)
                    ;
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Forwards the variant array and returns the service's integer result unchanged.
                var arrPrograma = (object[]) pDataIN;
                return com.GenerarRMT(arrPrograma);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message)
                    ;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message)
                    ;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message)
                    ;
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same conversion and error mapping as GenerarRMT, with no result returned.
                var arrPrograma = (object[]) pDataIN;
                com.AsignaEmpresa(arrPrograma);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message)
                    ;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message)
                    ;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message)
                    ;
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // On success the service's return value, output array and error text are passed
                // straight back to the COM client.
                var pIn = (object[]) pDataIN;
                object[] pOut;
                var result = com.EjecutarSQL(pIn, out pOut, out pStError);
                pDataOUT = pOut;
                return result;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because pIn is scoped to the try block. The retried call is
                // not covered by the later catch clauses.
                var pIn = (object[]) pDataIN;
                object[] pOut;
                var result = com.EjecutarSQL(pIn, out pOut, out pStError);
                pDataOUT = pOut;
                return result;
            }
            catch (TimeoutException)
            {
                // Timeouts are also retried after a relogin, as in AS_ApplyUpdates and
                // AS_GetRecords.
                InicializaServer();
                var pIn = (object[]) pDataIN;
                object[] pOut;
                var result = com.EjecutarSQL(pIn, out pOut, out pStError);
                pDataOUT = pOut;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message)
                    ;
            }
        }
        #endregion
        #region"Dispose"
                public void Dispose()
        {
            // com is null when Set_Appserver was never called, in which case there is nothing to
            // release.
            if (com != null)
            {
                // The cast requires the object from the wrapper's Channel property to implement
                // IClientChannel, which channels from a WCF ChannelFactory do.
                var channel = (System.ServiceModel.IClientChannel)com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    // A faulted channel is aborted, because Close on a faulted WCF channel throws;
                    // Close is used otherwise so the session ends gracefully.
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        #endregion
    }
}
