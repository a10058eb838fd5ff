using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KNmCtrasBD.Tests
{
    /// <summary>
    /// Each test drives KNmCtras as the desktop client does, against the application server's
    /// stand-in opened in-process on a port of localhost.
    /// </summary>
    public class KNmCtrasTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test and disposes it afterwards, so each test binds this
        /// port only after the previous host was aborted.
        /// </summary>
        private const string Puerto = "8531";
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private ServiceHost host = AppServer.Servidor.Abrir(int.Parse(Puerto));
        private KNmCtras servidor = new KNmCtras();
        private object owner = null;

        public KNmCtrasTests()
        {
            servidor.Set_Appserver("localhost", Puerto);
        }

        public void Dispose()
        {
            host.Abort();
        }

        private void Ingresar(string usuario, string clave)
        {
            object datos;
            string error;
            Assert.Equal(0, servidor.ProgramLogin(new object[] { usuario, clave }, out datos, out error));
        }

        private string Sql(params object[] datosIn)
        {
            object datos;
            string error;
            Assert.Equal(0, servidor.EjecutarSQL(datosIn, out datos, out error));
            return (string)((object[])datos)[0];
        }

        /// <summary>
        /// Loses every session: the host is closed and opened again, the data stays.
        /// </summary>
        private void Reabrir()
        {
            host.Abort();
            host = AppServer.Servidor.Abrir(int.Parse(Puerto));
        }

        private ICommunicationObject Canal()
        {
            // A rename or type change of the private field com shows up only at run time, as a
            // null or cast exception.
            return (ICommunicationObject)typeof(KNmCtras).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(servidor);
        }

        /// <summary>
        /// Faults the channel, as WCF does when its session is lost. Mono's WCF doesn't fault a
        /// channel whose server goes away, so the test faults the channel behind the proxy itself.
        /// </summary>
        private void Fallar()
        {
            RealProxy proxy = RemotingServices.GetRealProxy(Canal());
            object interno = proxy.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            // Relies on the nonpublic channel field and Fault method inside the proxy; where they
            // are missing, a lookup gives null and this throws NullReferenceException.
            interno.GetType().GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(interno, null);
        }

        /// <summary>
        /// Makes the call with a timeout of one second while another session keeps the server busy
        /// for longer, checks that it reports the inactivity message, then logs in again once the
        /// server is free.
        /// </summary>
        private void VencerElTiempo(Action llamada)
        {
            KNmCtras otro = new KNmCtras();
            otro.Set_Appserver("localhost", Puerto);
            object datos;
            string error;
            otro.ProgramLogin(new object[] { "ana", "clave1" }, out datos, out error);
            Task lento = Task.Run(() => otro.Generic(new object[] { "WITH RECURSIVE c(n) AS (SELECT 1 UNION ALL SELECT n + 1 FROM c WHERE n < 20000000) SELECT count(*) FROM c" }, out datos));
            // Lets the slow query take the lock first; if the tested call got there first, it
            // could finish in time and Assert.Throws would fail.
            Thread.Sleep(500);
            ((IContextChannel)Canal()).OperationTimeout = TimeSpan.FromSeconds(1);
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(llamada).Message);
            // The lock must be free again before signing in, or the new login could queue behind
            // the slow query.
            lento.Wait();
            otro.Dispose();
            servidor.Set_Appserver("localhost", Puerto);
            Ingresar("ana", "clave1");
        }

        [Fact]
        public void ProgramLogin_DaLosDatosDelUsuarioOElError()
        {
            object datos;
            string error;
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "ana", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, servidor.ProgramLogin(new object[] { "ana", "clave1" }, out datos, out error));
            Assert.Equal(new object[] { "ana", "Ana Pérez" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaFechaDelServidor()
        {
            Ingresar("ana", "clave1");
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_CambiaLaEmpresaDelUsuario()
        {
            Ingresar("ana", "clave1");
            servidor.AsignaEmpresa(new object[] { "07" });
            Assert.Contains("<empresa>07</empresa>", Sql("SELECT empresa FROM USUARIOS WHERE usuario = ?", "ana"));
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalidaDelUsuario()
        {
            Ingresar("ana", "clave1");
            servidor.ActualizarSalidas("PERSONAL");
            Assert.Contains("<programa>PERSONAL</programa>", Sql("SELECT programa FROM SALIDAS WHERE usuario = ?", "ana"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaLasRutasEnOrden()
        {
            Ingresar("ana", "clave1");
            object rutas;
            servidor.BuscarPathProgramaArreglo(new object[] { "PERSONAL", "NOMINA" }, "/p", "A", "ana", out rutas);
            // Each code gives its ruta, a space and the parameters, in input order:
            // C:\Programas\Personal.exe plus /p gives C:\Programas\Personal.exe /p.
            Assert.Equal(new object[] { @"C:\Programas\Personal.exe /p", @"C:\Programas\Nomina.exe /p" }, rutas);
        }

        [Fact]
        public void GenerarRMT_DaUnIdNuevoEnCadaLlamada()
        {
            Ingresar("ana", "clave1");
            int primero = servidor.GenerarRMT(new object[] { "a", 1 });
            // RMT rows persist across tests, so only the order of the ids is checked.
            Assert.True(servidor.GenerarRMT(new object[] { "b", 2 }) > primero);
        }

        [Fact]
        public void Generic_DaLaPrimeraFilaYElNumeroDeFilas()
        {
            Ingresar("ana", "clave1");
            object datos;
            Assert.Equal(2, servidor.Generic(new object[] { "SELECT codigo, nombre FROM EMPLEADOS WHERE codigo <> ? ORDER BY codigo", "E02" }, out datos));
            Assert.Equal(new object[] { "E01", "Marta Ruiz" }, datos);
        }

        [Fact]
        public void EjecutarSQL_DaLasFilasOElErrorDelSQLYNoLoRepiteSiVenceElTiempo()
        {
            Ingresar("ana", "clave1");
            Assert.Contains("<nombre>Jorge Díaz</nombre>", Sql("SELECT nombre FROM EMPLEADOS WHERE codigo = ?", "E02"));
            object datos;
            string error;
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "SELEC mal" }, out datos, out error));
            Assert.Contains("syntax error", error);
            VencerElTiempo(() => servidor.EjecutarSQL(new object[] { "INSERT INTO SALIDAS (usuario, programa) VALUES (?, ?)", "ana", "SQL" }, out datos, out error));
            // The INSERT held behind the slow query still runs once the lock frees, so a count of
            // exactly 1 shows the client did not send the timed-out call again.
            Assert.Contains("<n>1</n>", Sql("SELECT count(*) AS n FROM SALIDAS WHERE programa = ?", "SQL"));
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParams_DanTablasYColumnas()
        {
            Ingresar("ana", "clave1");
            Assert.Contains("<name>EMPLEADOS</name>", (string)servidor.AS_GetProviderNames());
            string columnas = (string)servidor.AS_GetParams("EMPLEADOS", ref owner);
            Assert.Contains("<name>codigo</name>", columnas);
            Assert.Contains("<name>nombre</name>", columnas);
        }

        [Fact]
        public void AS_GetRecords_DaLasPrimerasFilasYDevuelveParamsVacio()
        {
            Ingresar("ana", "clave1");
            int registros;
            object parametros = DBNull.Value;
            string filas = (string)servidor.AS_GetRecords("EMPLEADOS", 2, out registros, 0, null, ref parametros, ref owner);
            Assert.Equal(2, registros);
            Assert.Contains("E02", filas);
            Assert.DoesNotContain("E03", filas);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_EscribeLasFilasUnaVezAunqueVenzaElTiempo()
        {
            Ingresar("ana", "clave1");
            int errores;
            string delta = "<DocumentElement><EMPLEADOS><codigo>E09</codigo><nombre>Nuevo</nombre></EMPLEADOS></DocumentElement>";
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("EMPLEADOS", delta, -1, out errores, ref owner));
            Assert.Equal(0, errores);
            int registros;
            object parametros = new object[] { "E09" };
            Assert.Contains("Nuevo", (string)servidor.AS_GetRecords("EMPLEADOS", -1, out registros, 0, "SELECT * FROM EMPLEADOS WHERE codigo = ?", ref parametros, ref owner));
            delta = "<DocumentElement><SALIDAS><usuario>ana</usuario><programa>DELTA</programa></SALIDAS></DocumentElement>";
            VencerElTiempo(() => servidor.AS_ApplyUpdates("SALIDAS", delta, -1, out errores, ref owner));
            // As in the EjecutarSQL test, a count of 1 shows the delta reached the table once
            // despite the timeout.
            Assert.Contains("<n>1</n>", Sql("SELECT count(*) AS n FROM SALIDAS WHERE programa = ?", "DELTA"));
        }

        [Fact]
        public void AS_RowRequest_DaLaFilaPedida()
        {
            Ingresar("ana", "clave1");
            string fila = (string)servidor.AS_RowRequest("EMPLEADOS", "E03", 0, ref owner);
            Assert.Contains("Sofía Vega", fila);
            Assert.DoesNotContain("E01", fila);
        }

        [Fact]
        public void AS_DataRequestYAS_Execute_CuentanYEjecutan()
        {
            Ingresar("ana", "clave1");
            int antes = (int)servidor.AS_DataRequest("RMT", DBNull.Value);
            object parametros = "ana";
            servidor.AS_Execute("RMT", "INSERT INTO RMT (usuario, datos) VALUES (?, 'x')", ref parametros, ref owner);
            Assert.Equal(antes + 1, servidor.AS_DataRequest("RMT", DBNull.Value));
        }

        [Fact]
        public void Dispose_CierraElCanalOLoAbortaSiEstaCaido()
        {
            Ingresar("ana", "clave1");
            ICommunicationObject canal = Canal();
            servidor.Dispose();
            Assert.Equal(CommunicationState.Closed, canal.State);
            servidor.Set_Appserver("localhost", Puerto);
            canal = Canal();
            Fallar();
            Assert.Equal(CommunicationState.Faulted, canal.State);
            servidor.Dispose();
            // The test name asks for Abort on a faulted channel, and Abort also leaves it Closed.
            Assert.Equal(CommunicationState.Closed, canal.State);
        }

        [Fact]
        public void LlamadaSinIngresar_LlegaComoCOMExceptionConElMensajeDelServidor()
        {
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => servidor.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void SesionPerdida_ReconectaYRepiteElIngresoOAvisaLaInactividad()
        {
            Ingresar("ana", "clave1");
            Reabrir();
            Fallar();
            // After the host is reopened and the channel faulted, the query is still expected to
            // succeed, so the client must reconnect and sign in again with the user and password
            // it was given before.
            Assert.Contains("Jorge Díaz", Sql("SELECT nombre FROM EMPLEADOS WHERE codigo = ?", "E02"));
            Reabrir();
            int registros;
            object parametros = DBNull.Value;
            Assert.Contains("E01", (string)servidor.AS_GetRecords("EMPLEADOS", -1, out registros, 0, "", ref parametros, ref owner));
            Reabrir();
            object datos;
            // Generic and, below, BuscarFechaServidor are expected to report inactivity instead;
            // the client is then pointed at the server and signed in again.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => servidor.Generic(new object[] { "SELECT 1" }, out datos)).Message);
            servidor.Set_Appserver("localhost", Puerto);
            Ingresar("ana", "clave1");
            Reabrir();
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => servidor.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void SesionPerdida_ConIngresoRechazado_DaElErrorDelIngreso()
        {
            Ingresar("luis", "clave2");
            // Changing luis's password within the live session makes the automatic sign-in after
            // the loss fail, and the test then expects that sign-in's error text.
            Sql("UPDATE USUARIOS SET clave = ? WHERE usuario = ?", "otra", "luis");
            Reabrir();
            Fallar();
            object datos;
            string error;
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
        }

        [Fact]
        public void DatosQueNoSonArreglo_DanInvalidCastOCOMException()
        {
            Ingresar("ana", "clave1");
            // A string where an array is expected gives InvalidCastException here but a
            // COMException for ProgramLogin.
            Assert.Throws<InvalidCastException>(() => servidor.AS_DataRequest("RMT", "x"));
            object datos;
            string error;
            Assert.Throws<COMException>(() => servidor.ProgramLogin("ana", out datos, out error));
        }
    }
}
