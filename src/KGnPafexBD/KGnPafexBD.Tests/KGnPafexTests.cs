using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KGnPafexBD.Tests
{
    // KGnPafex contra el servidor sustituto (stubs/KGnPafexWCF) abierto en este proceso.
    public class KGnPafexTests : IDisposable
    {
        private const int Puerto = 18090;
        /// <summary>
        /// Field initializers run before the constructor body, so the server is already listening
        /// when Set_Appserver runs; the field is not readonly because SesionPerdida replaces the
        /// host.
        /// </summary>
        private ServiceHost host = KGnPafexWCF.KGnPafexWCF.Abrir(Puerto);
        private readonly KGnPafex kactus = new KGnPafex();

        public KGnPafexTests()
        {
            kactus.Set_Appserver("localhost", Puerto.ToString());
        }

        public void Dispose()
        {
            kactus.Dispose();
            host.Close();
        }

        private object[] Login(string usuario)
        {
            object datos;
            string error;
            // Asserts success, so tests that need a logged-in user fail here if login breaks.
            Assert.Equal(0, kactus.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error));
            return (object[])datos;
        }

        // El canal vence en 1 s mientras el servidor, que escribe cada llamada en Console.Out, espera 3 s a que se libere.
        private void ConServidorDemorado(Action llamada)
        {
            // Reads the client's private channel field by name; if that field is renamed, this
            // line throws NullReferenceException.
            object canal = typeof(KGnPafex).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus);
            ((IContextChannel)canal).OperationTimeout = TimeSpan.FromSeconds(1);
            ManualResetEvent tomado = new ManualResetEvent(false);
            Thread demora = new Thread(() => { lock (Console.Out) { tomado.Set(); Thread.Sleep(3000); } });
            demora.Start();
            // Waits until the thread holds Console.Out, so the call cannot finish before the
            // server is blocked.
            tomado.WaitOne();
            llamada();
            // Joining releases the lock before the test ends, so later tests are not slowed by the
            // blocked server.
            demora.Join();
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioOError()
        {
            Assert.Equal("juan", Login("juan")[0]);

            object datos;
            string error;
            // An empty user gives code 1 and a message instead of data.
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Contains("Usuario", error);
        }

        [Fact]
        public void Generic_LlevaDatosYEmpresa_DBNullComoVacio()
        {
            Login("juan");
            kactus.AsignaEmpresa(new object[] { "EMP1" });
            object datos;
            // The return value is the number of input items, 2, and the output puts user and
            // company ahead of them.
            Assert.Equal(2, kactus.Generic(new object[] { "a", 7 }, out datos));
            Assert.Equal(new object[] { "juan", "EMP1", "a", 7 }, (object[])datos);

            // The test expects DBNull to go out as one empty string: one item gives code 1, and
            // the output is user, company, "".
            Assert.Equal(1, kactus.Generic(DBNull.Value, out datos));
            Assert.Equal("", ((object[])datos)[2]);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveElReloj()
        {
            // The server runs in this process, so its clock is the local clock; the one-minute
            // margin only absorbs call time.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_y_GenerarRMT_LleganAlServidor()
        {
            kactus.ActualizarSalidas("NMPROG");
            // The queues are static and shared by every test, so only the newest entry belongs to
            // this call.
            Assert.Equal("NMPROG", KGnPafexWCF.KGnPafexWCF.Salidas.Last());

            Assert.Equal(2, kactus.GenerarRMT(new object[] { "RMT", 2026 }));
            Assert.Equal(2026, KGnPafexWCF.KGnPafexWCF.RMT.Last());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UnaRutaPorPrograma()
        {
            object datos;
            kactus.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "-p", "A", "juan", out datos);
            // Each path is built as /kactus/{type}/{user}/{program}.exe followed by the
            // parameters.
            Assert.Equal(new object[] { "/kactus/A/juan/NM01.exe -p", "/kactus/A/juan/NM02.exe -p" }, (object[])datos);
        }

        [Fact]
        public void EjecutarSQL_ConSentenciaYVacia()
        {
            Login("juan");
            object datos;
            string error;
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // The user in the result comes from the earlier Login in the same session.
            Assert.Equal(new object[] { "juan", "SELECT 1" }, (object[])datos);

            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Contains("vacía", error);

            // Si el plazo vence con la sentencia ya enviada, no se ejecuta otra vez.
            ConServidorDemorado(() => Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "UPDATE t" }, out datos, out error)));
        }

        [Fact]
        public void Proveedor_ApplyUpdatesLuegoGetRecords()
        {
            int errores, registros;
            object owner = null, parametros = DBNull.Value;
            // The test expects the server's null reply to arrive as DBNull.Value. This first delta
            // creates the package {1,2}, and the next one appends 3.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("dspPrueba", new byte[] { 1, 2 }, 0, out errores, ref owner));
            kactus.AS_ApplyUpdates("dspPrueba", new byte[] { 3 }, 0, out errores, ref owner);
            Assert.Equal(0, errores);

            // Three bytes were applied, so the record count is 3.
            Assert.Equal(new byte[] { 1, 2, 3 }, kactus.AS_GetRecords("dspPrueba", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(3, registros);
            // The test expects parameters sent as DBNull to come back as an empty string.
            Assert.Equal("", parametros);
            // Contains rather than Equals, because other tests add their own providers to the
            // shared list.
            Assert.Contains("dspPrueba", (string)kactus.AS_GetProviderNames());

            // Si el plazo vence con el delta ya enviado, no se aplica otra vez.
            Login("juan");
            ConServidorDemorado(() => Assert.Throws<COMException>(() => kactus.AS_ApplyUpdates("dspPrueba", new byte[] { 4 }, 0, out errores, ref owner)));
        }

        [Fact]
        public void Proveedor_GetParamsRowRequestDataRequestExecute()
        {
            int errores;
            object owner = null;
            kactus.AS_ApplyUpdates("dspOtro", new byte[] { 9 }, 0, out errores, ref owner);

            // The package holds one byte {9}, so the name is followed by ":1".
            Assert.Equal("dspOtro:1", kactus.AS_GetParams("dspOtro", ref owner));
            Assert.Equal(new byte[] { 9 }, kactus.AS_RowRequest("dspOtro", new byte[] { 9 }, 2, ref owner));
            // The server writes the request type, 2, back into OwnerData.
            Assert.Equal(2, owner);
            Assert.Equal("x,5:1", kactus.AS_DataRequest("dspOtro", new object[] { "x", 5 }));
            // DBNull goes out as no data, leaving only ":1".
            Assert.Equal(":1", kactus.AS_DataRequest("dspOtro", DBNull.Value));
            object parametros = null;
            kactus.AS_Execute("dspOtro", "UPDATE", ref parametros, ref owner);
            Assert.Equal("UPDATE:1", parametros);
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMException()
        {
            object owner = null;
            // The server's fault message reaches the caller unchanged as the COMException message.
            COMException ex = Assert.Throws<COMException>(() => kactus.AS_GetParams("dspNoExiste", ref owner));
            Assert.Equal("Proveedor desconocido: dspNoExiste", ex.Message);
        }

        [Fact]
        public void SesionPerdida_IngresaDeNuevoYReintenta()
        {
            Login("ana");
            // Reopening on the same port gives a new session that has no user.
            host.Close();
            host = KGnPafexWCF.KGnPafexWCF.Abrir(Puerto);

            object datos;
            string error;
            // The test expects the client to log in again as "ana" and retry, instead of failing.
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            kactus.Dispose();
            // The class Dispose then disposes the client a second time, so a repeated Dispose must
            // not throw.
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }
    }
}
