/*
 * Runs KNmProac against the application server named on the command line, the way a COM client
 * would. It logs in with the given user and password, then asks for the server date, calls Generic
 * and does one AS_ApplyUpdates and one AS_GetRecords on the provider "clientes", printing each
 * result.
 */
namespace Example
{
    using System;
    using KNmProacBD;

    /// <summary>
    /// Does what a COM client does: Example.exe host port user password.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            var proac = new KNmProac();
            proac.Set_Appserver(args[0], args[1]);
            object usuario;
            string error;
            int resultado = proac.ProgramLogin(new object[] { args[2], args[3] }, out usuario, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + error);
            // Only a result of 1 ends the run, with exit code 1 after disposing the object; any
            // other value carries on.
            if (resultado == 1)
            {
                proac.Dispose();
                return 1;
            }

            Console.WriteLine("BuscarFechaServidor: " + proac.BuscarFechaServidor());

            object salida;
            int items = proac.Generic(new object[] { "uno", "dos" }, out salida);
            // The output is cast to object[], so an output that is not an array throws
            // InvalidCastException here.
            Console.WriteLine("Generic: " + items + " items: " + string.Join(", ", (object[])salida));

            int errores;
            object owner = null;
            proac.AS_ApplyUpdates("clientes", new object[] { 1, "Ana" }, 0, out errores, ref owner);
            int recibidos;
            object parametros = DBNull.Value;
            var registros = (object[])proac.AS_GetRecords("clientes", 10, out recibidos, 0, "", ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + recibidos + " registros");
            foreach (object[] registro in registros)
            {
                Console.WriteLine("  " + string.Join(", ", registro));
            }

            proac.Dispose();
            return 0;
        }
    }
}
