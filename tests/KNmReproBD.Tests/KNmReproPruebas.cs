using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmReproServer;
using Xunit;

namespace KNmReproBD.Tests
{
    // Cada prueba crea KNmRepro como el cliente COM y lo conecta al stand-in del servidor de aplicaciones,
    // hospedado en un puerto local; las llamadas sin respuesta se ven llegar en la consola del stand-in.
    public class KNmReproPruebas : IDisposable
    {
        private readonly string direccion = "localhost:" + PuertoLibre();
        private readonly StringWriter consola = new StringWriter();
        /// <summary>
        /// The real console is kept before the constructor redirects it, so Dispose can put it back
        /// and later output is not lost in this test's writer.
        /// </summary>
        private readonly TextWriter consolaOriginal = Console.Out;
        private readonly KNmRepro repro;
        private ServiceHost host;
        /// <summary>
        /// Stands for OwnerData in every call that takes it. Several tests check that the array
        /// comes back equal to { "propio" } after the call.
        /// </summary>
        private object propietario = new object[] { "propio" };

        public KNmReproPruebas()
        {
            // Console.SetOut runs before Conectar, so the ProgramLogin line for "ana" is captured
            // along with every later call.
            host = ServidorKNmRepro.Hospedar(direccion, "KNmRepro");
            Console.SetOut(consola);
            repro = Conectar("ana");
        }

        public void Dispose()
        {
            repro.Dispose();
            host.Close();
            Console.SetOut(consolaOriginal);
        }

        /// <summary>
        /// Port 0 lets the OS choose a free port. The listener is stopped right away, so only the
        /// number is kept for the host.
        /// </summary>
        private static int PuertoLibre()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            var puerto = ((IPEndPoint) escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        /// <summary>
        /// The login result is not checked, so a rejected login (empty user) still returns a
        /// client; SesionPerdida_IniciaDeNuevoYRepiteOLanzaElRechazo relies on this.
        /// </summary>
        private KNmRepro Conectar(string usuario)
        {
            var cliente = new KNmRepro();
            cliente.Set_Appserver(direccion, "KNmRepro");
            object datos;
            string error;
            cliente.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
            return cliente;
        }

        private void Llego(string linea)
        {
            // The newline is added so the expected text must end where the printed line ends, not
            // just be a prefix of a longer line.
            Assert.Contains(linea + Environment.NewLine, consola.ToString());
        }

        private object Guardar(string proveedor, params object[] registros)
        {
            int errores;
            var resultado = repro.AS_ApplyUpdates(proveedor, registros, 0, out errores, ref propietario);
            Assert.Equal(0, errores);
            return resultado;
        }

        [Fact]
        public void ProgramLogin_DevuelveRespuestaYRechazoDelServidor()
        {
            var cliente = new KNmRepro();
            cliente.Set_Appserver(direccion, "KNmRepro");
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal("", error);

            Assert.Equal(1, cliente.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal(new object[0], datos);
            Assert.Equal("Usuario requerido", error);
            cliente.Dispose();
        }

        [Fact]
        public void AS_GetRecords_DevuelveRegistrosYParamsVacio()
        {
            Guardar("registros", new object[] { 1, "uno" }, new object[] { 2, "dos" });
            int cuantos;
            object parametros = new object[] { 7 };
            // Two rows are stored and Count 1 keeps only the first. The null CommandText is
            // expected to print with quotes (\"\"), which means the server got an empty string
            // rather than null. The Params array [7] is expected to come back as "".
            var registros = repro.AS_GetRecords("registros", 1, out cuantos, 0, null, ref parametros,
                ref propietario);
            Assert.Equal(new object[] { new object[] { 1, "uno" } }, registros);
            Assert.Equal(1, cuantos);
            Assert.Equal("", parametros);
            Llego("AS_GetRecords(\"registros\", 1, 0, \"\", [7], [\"propio\"])");
        }

        [Fact]
        public void AS_ApplyUpdates_DevuelveDBNullErroresYOwnerData()
        {
            Assert.Equal(DBNull.Value, Guardar("guardar", "fila"));
            Assert.Equal(new object[] { "propio" }, propietario);
            Llego("AS_ApplyUpdates(\"guardar\", [\"fila\"], 0, [\"propio\"])");
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLosNombres()
        {
            Guardar("nombres", "fila");
            // Contains rather than equality, since the shared store may hold names saved by other
            // tests.
            Assert.Contains("nombres", ((string) repro.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParams_DevuelveParametrosYOwnerData()
        {
            Assert.Equal(new object[] { "proveedor" }, repro.AS_GetParams("proveedor", ref propietario));
            Assert.Equal(new object[] { "propio" }, propietario);
        }

        [Fact]
        public void AS_RowRequest_DevuelveRespuestaYOwnerData()
        {
            Assert.Equal(new object[] { 5 }, repro.AS_RowRequest("proveedor", new object[] { 5 }, 1, ref propietario));
            Assert.Equal(new object[] { "propio" }, propietario);
        }

        [Fact]
        public void AS_Execute_LlegaConComandoYParams()
        {
            object parametros = new object[] { 3 };
            repro.AS_Execute("proveedor", "borrar", ref parametros, ref propietario);
            Llego("AS_Execute(\"proveedor\", \"borrar\", [3], [\"propio\"])");
        }

        [Fact]
        public void AS_DataRequest_DevuelveRespuesta()
        {
            Assert.Equal(new object[] { 1, "a" }, repro.AS_DataRequest("proveedor", new object[] { 1, "a" }));
        }

        [Fact]
        public void Generic_DevuelveRcYArreglo()
        {
            object salida;
            Assert.Equal(2, repro.Generic(new object[] { "a", 1 }, out salida));
            Assert.Equal(new object[] { "a", 1 }, salida);
        }

        [Fact]
        public void DBNullDelCliente_SeEnviaComoVacio()
        {
            object salida;
            Assert.Equal(1, repro.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
            Assert.Equal(new object[] { "" }, repro.AS_DataRequest("proveedor", DBNull.Value));

            int cuantos;
            object parametros = DBNull.Value;
            repro.AS_GetRecords("vacio", 0, out cuantos, 0, "", ref parametros, ref propietario);
            Llego("AS_GetRecords(\"vacio\", 0, 0, \"\", [\"\"], [\"propio\"])");
            Assert.Equal("", parametros);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveElRelojDelServidor()
        {
            var antes = DateTime.Now;
            var fecha = repro.BuscarFechaServidor();
            Assert.InRange(fecha, antes.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaConElPrograma()
        {
            repro.ActualizarSalidas("NM001");
            Llego("ActualizarSalidas(\"NM001\")");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveArreglo()
        {
            object salida;
            repro.BuscarPathProgramaArreglo(new object[] { "NM001" }, "", "A", "ana", out salida);
            Assert.Equal(new object[] { "NM001" }, salida);
        }

        [Fact]
        public void GenerarRMT_DevuelveEnteroDelServidor()
        {
            Assert.Equal(3, repro.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_LlegaConSuArreglo()
        {
            repro.AsignaEmpresa(new object[] { "EMP01" });
            Llego("AsignaEmpresa([\"EMP01\"])");
        }

        [Fact]
        public void EjecutarSQL_DevuelveRcArregloYError()
        {
            object salida;
            string error;
            Assert.Equal(1, repro.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
            Assert.Equal(new object[] { "select 1" }, salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void LlamadaAntesDelLogin_LanzaCOMExceptionConElMensajeDelFallo()
        {
            var cliente = new KNmRepro();
            cliente.Set_Appserver(direccion, "KNmRepro");
            int cuantos;
            object parametros = "";
            var ex = Assert.Throws<COMException>(() =>
                cliente.AS_GetRecords("registros", 0, out cuantos, 0, "", ref parametros, ref propietario));
            Assert.Equal("Sesión no iniciada", ex.Message);
            cliente.Dispose();
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            repro.Dispose();
            // After Dispose, any call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => repro.BuscarFechaServidor());
        }

        [Fact]
        public void SesionPerdida_IniciaDeNuevoYRepiteOLanzaElRechazo()
        {
            Guardar("perdida", "fila");
            var otro = Conectar("luis");
            var rechazado = Conectar("");
            var caido = Conectar("eva");

            // Restarting the host on the same address drops every session, but the static store
            // still holds "fila" for "perdida".
            host.Close();
            host = ServidorKNmRepro.Hospedar(direccion, "KNmRepro");
            // Clearing the log leaves only lines printed after the restart for Llego to search.
            consola.GetStringBuilder().Clear();

            int cuantos;
            object parametros = "";
            // "ana" is expected to get the row back with no error even though its session was
            // lost.
            Assert.Equal(new object[] { "fila" },
                repro.AS_GetRecords("perdida", 0, out cuantos, 0, "", ref parametros, ref propietario));
            object salida;
            string error;
            Assert.Equal(1, otro.EjecutarSQL(new object[] { "select 1" }, out salida, out error));
            Assert.Equal(new object[] { "select 1" }, salida);
            // This line shows that "luis" logged in again with its saved credentials before the
            // SQL call was answered.
            Llego("ProgramLogin([\"luis\", \"clave\"])");
            var ex = Assert.Throws<COMException>(() =>
                rechazado.AS_GetRecords("perdida", 0, out cuantos, 0, "", ref parametros, ref propietario));
            // The empty user is refused again, and that refusal's message is expected to reach the
            // caller as the COMException.
            Assert.Equal("Usuario requerido", ex.Message);

            // For "eva" the test expects a COMException from this call, unlike the recovered calls
            // above.
            Assert.Throws<COMException>(() => caido.BuscarFechaServidor());
            caido.Dispose();
        }
    }
}
