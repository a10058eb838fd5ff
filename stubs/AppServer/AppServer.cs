// Stand-in for the application server, which is a whole host program with its own sign-in and
// database and can't be had here. It serves the contract of src/ServiceReference over net.tcp
// with a session, on a fresh SQLite database made from datos.sql, so that KNmCtras can run.
using System;
using System.Data;
using System.IO;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmCtrasBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKNmCtrasWCF
    {
        private static SqliteConnection conexion;
        /// <summary>
        /// The user of this session, set by ProgramLogin.
        /// </summary>
        private string usuario;

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            ServiceHost host = Abrir(puerto);
            Console.WriteLine("Escuchando en net.tcp://localhost:{0}/IKNmCtrasWCF (Enter para terminar)", puerto);
            Console.ReadLine();
            host.Close();
        }

        /// <summary>
        /// Opens the host on the port. The database is made on the first call in a process and
        /// outlives the hosts, so closing and reopening one loses the sessions but not the data.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            if (conexion == null)
            {
                conexion = new SqliteConnection("Data Source=" + Path.Combine(Path.GetTempPath(), "appserver-" + Guid.NewGuid().ToString("N") + ".db"));
                conexion.Open();
                Consultar(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql")));
            }
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKNmCtrasWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/IKNmCtrasWCF");
            host.Open();
            return host;
        }

        /// <summary>
        /// Runs sql with the values as its ? parameters, in order, and returns its rows.
        /// </summary>
        private static DataTable Consultar(string sql, params object[] valores)
        {
            lock (conexion)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, conexion))
                {
                    foreach (object valor in valores)
                        comando.Parameters.Add(new SqliteParameter { Value = valor });
                    DataTable tabla = new DataTable("Fila");
                    using (IDataReader lector = comando.ExecuteReader())
                        tabla.Load(lector);
                    return tabla;
                }
            }
        }

        private static object[] Resto(object[] datos)
        {
            object[] resto = new object[datos.Length - 1];
            Array.Copy(datos, 1, resto, 0, resto.Length);
            return resto;
        }

        private static DataColumnCollection Columnas(string proveedor)
        {
            return Consultar("SELECT * FROM " + proveedor + " LIMIT 0").Columns;
        }

        private static string Xml(DataTable tabla)
        {
            StringWriter texto = new StringWriter();
            tabla.WriteXml(texto);
            return texto.ToString();
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            DataTable tabla = Consultar("SELECT usuario, nombre FROM USUARIOS WHERE usuario = ? AND clave = ?", pDataIN);
            pDataOUT = null;
            pStError = "";
            if (tabla.Rows.Count == 0)
            {
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            usuario = (string)tabla.Rows[0][0];
            pDataOUT = tabla.Rows[0].ItemArray;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            Consultar("UPDATE USUARIOS SET empresa = ? WHERE usuario = ?", pDataIN[0], usuario);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Consultar("INSERT INTO SALIDAS (usuario, programa, fecha) VALUES (?, ?, ?)", usuario, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                DataTable tabla = Consultar("SELECT ruta FROM PROGRAMAS WHERE codigo = ?", pArrPrograma[i]);
                pDataOUT[i] = tabla.Rows.Count == 0 ? "" : tabla.Rows[0][0] + " " + pStParams;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return Convert.ToInt32(Consultar("INSERT INTO RMT (usuario, datos) VALUES (?, ?); SELECT last_insert_rowid()", usuario, string.Join(";", pDataIN)).Rows[0][0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            DataTable tabla = Consultar((string)pDataIN[0], Resto(pDataIN));
            pDataOUT = tabla.Rows.Count == 0 ? new object[0] : tabla.Rows[0].ItemArray;
            return tabla.Rows.Count;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = null;
            pStError = "";
            try
            {
                pDataOUT = new object[] { Xml(Consultar((string)pDataIN[0], Resto(pDataIN))) };
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return Xml(Consultar("SELECT name FROM sqlite_master WHERE type = 'table'"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            DataTable nombres = new DataTable("Fila");
            nombres.Columns.Add("name");
            foreach (DataColumn columna in Columnas(ProviderName))
                nombres.Rows.Add(columna.ColumnName);
            return Xml(nombres);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            DataTable tabla = Consultar(CommandText != "" ? CommandText : "SELECT * FROM " + ProviderName, Params);
            tabla.TableName = ProviderName;
            while (Count >= 0 && tabla.Rows.Count > Count)
                tabla.Rows.RemoveAt(tabla.Rows.Count - 1);
            RecsOut = tabla.Rows.Count;
            return Xml(tabla);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            DataTable tabla = Consultar("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0].ColumnName + " = ?", Row);
            tabla.TableName = ProviderName;
            return Xml(tabla);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Convert.ToInt32(Consultar("SELECT count(*) FROM " + ProviderName).Rows[0][0]);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Consultar(CommandText, Params as object[] ?? new object[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            DataSet delta = new DataSet();
            delta.ReadXml(new StringReader((string)Delta));
            ErrorCount = 0;
            string errores = null;
            foreach (DataTable tabla in delta.Tables)
            {
                string[] columnas = new string[tabla.Columns.Count];
                for (int i = 0; i < columnas.Length; i++)
                    columnas[i] = tabla.Columns[i].ColumnName;
                string sql = "INSERT OR REPLACE INTO " + ProviderName + " (" + string.Join(", ", columnas) + ") VALUES (" + string.Join(", ", Array.ConvertAll(columnas, c => "?")) + ")";
                foreach (DataRow fila in tabla.Rows)
                {
                    try
                    {
                        Consultar(sql, fila.ItemArray);
                    }
                    catch (SqliteException e)
                    {
                        ErrorCount++;
                        errores += e.Message + "\n";
                    }
                }
            }
            return errores;
        }
    }
}
