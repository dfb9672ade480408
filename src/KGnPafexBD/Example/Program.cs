// Hace lo que hace el cliente Kactus: crea KGnPafex, se conecta y llama cada método.
// Uso: mono Example.exe servidor puerto usuario clave
using System;
using KGnPafexBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // All calls below go through this one client, so the login and the company set later
            // apply to the calls that follow.
            KGnPafex kactus = new KGnPafex();
            // Server and port come from the first two arguments as strings; with fewer than four
            // arguments, indexing throws IndexOutOfRangeException.
            kactus.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            // The return code is printed first; the tests expect 0 on success, and 1 with a
            // message when user or password is empty.
            Console.WriteLine("ProgramLogin: " + kactus.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) + " " + Texto(datos) + error);

            kactus.AsignaEmpresa(new object[] { "EMPRESA1" });
            Console.WriteLine("AsignaEmpresa: EMPRESA1");
            Console.WriteLine("Generic: " + kactus.Generic(new object[] { "a", 1 }, out datos) + " " + Texto(datos));
            Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());
            kactus.ActualizarSalidas("NMPROG");
            Console.WriteLine("ActualizarSalidas: NMPROG");
            kactus.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "-p", "A", args[2], out datos);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(datos));
            Console.WriteLine("GenerarRMT: " + kactus.GenerarRMT(new object[] { "RMT", 2026 }));
            Console.WriteLine("EjecutarSQL: " + kactus.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error) + " " + Texto(datos) + error);

            int errores, registros;
            object owner = null, parametros = DBNull.Value;
            // In the tests a provider only answers after a delta has been applied to it, so this
            // call comes before AS_GetRecords.
            kactus.AS_ApplyUpdates("dspEmpleados", new byte[] { 1, 2, 3 }, 0, out errores, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
            object paquete = kactus.AS_GetRecords("dspEmpleados", -1, out registros, 0, "", ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + registros + " registros, " + BitConverter.ToString((byte[])paquete));

            kactus.Dispose();
        }

        private static string Texto(object datos)
        {
            // Anything that is not an object array, such as null from a failed call, prints as an
            // empty string.
            return datos is object[] ? string.Join(", ", (object[])datos) : "";
        }
    }
}
