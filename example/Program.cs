/*
 * Runs one short client session against the application server. It signs in; if that fails, it
 * prints the server's message and exits with 1. Otherwise it prints the server date, the EMPLEADOS
 * table and one employee row, then disposes the client.
 */
using System;
using KNmCtrasBD;

namespace Example
{
    /// <summary>
    /// Does the desktop client's part: creates KNmCtras, logs in and makes a few calls.
    /// Arguments: host port usuario clave.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            KNmCtras servidor = new KNmCtras();
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
            int registros;
            object parametros = DBNull.Value;
            object owner = null;
            Console.WriteLine(servidor.AS_GetRecords("EMPLEADOS", -1, out registros, 0, "", ref parametros, ref owner));
            servidor.EjecutarSQL(new object[] { "SELECT codigo, nombre FROM EMPLEADOS WHERE codigo = ?", "E02" }, out datos, out error);
            Console.WriteLine(((object[])datos)[0]);
            servidor.Dispose();
            return 0;
        }
    }
}
