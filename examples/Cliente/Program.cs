// Hace la parte del cliente COM (el programa Delphi que crea "KNmReproBD.KNmRepro"), que aquí no hay.
// Uso: Cliente.exe host:puerto servicio usuario clave [datos de Generic...]
using System;
using System.Linq;
using KNmReproBD;

namespace Cliente
{
    internal static class Program
    {
        /// <summary>
        /// Needs at least four arguments. With fewer, indexing args throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static void Main(string[] args)
        {
            var repro = new KNmRepro();
            repro.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            var rc = repro.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: rc " + rc + ", datos [" + string.Join(", ", (object[]) datos) +
                "], error \"" + error + "\"");
            if (rc == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + repro.BuscarFechaServidor());
                object salida;
                // Arguments from the fifth on go to Generic as strings, in order. With exactly
                // four arguments, Generic gets an empty array.
                rc = repro.Generic(args.Skip(4).ToArray<object>(), out salida);
                Console.WriteLine("Generic: rc " + rc + ", [" + string.Join(", ", (object[]) salida) + "]");
            }
            repro.Dispose();
        }
    }
}
