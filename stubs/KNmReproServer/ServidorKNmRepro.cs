// Stand-in del servidor de aplicaciones Kactus, que no se puede tener aquí: sirve el contrato
// IKNmReproWCF con respuestas calculadas de lo que recibe y escribe una línea por llamada.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmReproBD.ServiceReference;

namespace KNmReproServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmRepro : IKNmReproWCF
    {
        // Filas guardadas por ProviderName, un solo almacén para todas las sesiones
        private static readonly Dictionary<string, List<object>> filas = new Dictionary<string, List<object>>();
        private string usuario;

        public static void Main(string[] args)
        {
            var host = Hospedar(args[0], args[1]);
            Console.WriteLine("Servidor en net.tcp://" + args[0] + "/" + args[1] + ", Enter para terminar");
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            host.Close();
        }

        public static ServiceHost Hospedar(string valueA, string valueB)
        {
            var host = new ServiceHost(typeof(ServidorKNmRepro));
            SerializadorTiposConocidos.Aplicar(host.AddServiceEndpoint(typeof(IKNmReproWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + "/" + valueB));
            host.Open();
            return host;
        }

        // Escribe la llamada y exige una sesión iniciada
        private void Atender(string operacion, params object[] argumentos)
        {
            Escribir(operacion, argumentos);
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        private static void Escribir(string operacion, object[] argumentos)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
        }

        private static string Texto(object valor)
        {
            var arreglo = valor as object[];
            if (arreglo != null)
                return "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
            return valor is string ? "\"" + valor + "\"" : Convert.ToString(valor);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Escribir("ProgramLogin", new object[] { pDataIN });
            var usuarioPedido = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(usuarioPedido))
            {
                pDataOUT = new object[0];
                pStError = "Usuario requerido";
                return 1;
            }
            usuario = usuarioPedido;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            Atender("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (filas)
            {
                if (!filas.ContainsKey(ProviderName))
                    filas[ProviderName] = new List<object>();
                filas[ProviderName].AddRange((object[]) Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
            string CommandText, ref object[] Params, ref object OwnerData)
        {
            Atender("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] registros;
            lock (filas)
            {
                List<object> guardadas;
                registros = filas.TryGetValue(ProviderName, out guardadas) ? guardadas.ToArray() : new object[0];
            }
            if (Count > 0)
                registros = registros.Take(Count).ToArray();
            RecsOut = registros.Length;
            return registros;
        }

        // El contrato no conoce object[] en esta respuesta: los nombres van separados por comas
        public object AS_GetProviderNames()
        {
            Atender("AS_GetProviderNames");
            lock (filas)
            {
                return string.Join(",", filas.Keys);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Atender("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Atender("AS_GetParams", ProviderName, OwnerData);
            return new object[] { ProviderName };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Atender("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Atender("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Atender("Generic", new object[] { pDataIN });
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Atender("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Atender("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object[] pDataOUT)
        {
            Atender("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Atender("GenerarRMT", new object[] { pDataIN });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Atender("AsignaEmpresa", new object[] { pDataIN });
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Atender("EjecutarSQL", new object[] { pDataIN });
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
