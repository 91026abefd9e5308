namespace KNmProacBD.Tests
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using ProacServer;
    using Xunit;

    /// <summary>
    /// One test for each job of KNmProac, through the stand-in server.
    /// </summary>
    public class KNmProacTests : ServidorDePrueba
    {
        [Fact]
        public void ProgramLogin_AceptaLaClaveYRechazaOtra()
        {
            object usuario;
            string error;
            Assert.Equal(0, Ingresar("secreto", out usuario, out error));
            Assert.Equal(new object[] { "ana" }, (object[])usuario);

            Assert.Equal(1, Ingresar("otra", out usuario, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void Generic_DevuelveElUsuarioYLosItems()
        {
            Ingresar();
            object salida;
            Assert.Equal(2, proac.Generic(new object[] { "a", 7 }, out salida));
            Assert.Equal(new object[] { "ana", "a", 7 }, (object[])salida);

            Assert.Equal(1, proac.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "ana", "" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaHoraDelServidor()
        {
            Ingresar();
            // Server and test share one process and clock, so a one-minute window is enough.
            Assert.InRange(proac.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_BuscarPathYActualizarSalidas()
        {
            Ingresar();
            proac.AsignaEmpresa(new object[] { "E01" });
            object rutas;
            proac.BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, "", "A", "ana", out rutas);
            Assert.Equal(new object[] { "E01/NOM", "E01/CON" }, (object[])rutas);

            // Salidas is static and keeps entries from every host in the process, so the port
            // makes the code unique to this test.
            string programa = "NOM-" + puerto;
            proac.ActualizarSalidas(programa);
            Assert.Contains(programa, ProacService.Salidas);
        }

        [Fact]
        public void GenerarRMT_DaElNumeroDeItems()
        {
            Ingresar();
            Assert.Equal(3, proac.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLosItemsOElError()
        {
            Ingresar();
            object salida;
            string error;
            Assert.Equal(0, proac.EjecutarSQL(new object[] { "SELECT 1", 5 }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1", 5 }, (object[])salida);

            Assert.Equal(1, proac.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("La sentencia SQL está vacía", error);

            // The channel now waits one second while the server sleeps two, so the call throws. A
            // recibidas of 1 shows the statement reached the server once and was not sent again.
            Demorar("EjecutarSQL");
            Assert.Throws<COMException>(() => proac.EjecutarSQL(new object[] { "INSERT 1" }, out salida, out error));
            Assert.Equal(1, recibidas);
        }

        [Fact]
        public void ExecRemoteFunction_DevuelveElNombreYLosItems()
        {
            Ingresar();
            object salida;
            string error;
            Assert.Equal(0, proac.ExecRemoteFunction("Calcular", new object[] { 1, "x" }, out salida, out error));
            Assert.Equal(new object[] { "Calcular", 1, "x" }, (object[])salida);
        }

        [Fact]
        public void DataSnap_ApplyUpdatesGetRecordsYProviderNames()
        {
            Ingresar();
            // g_registros is static and shared by every host in the process. The port keeps this
            // provider fresh, so the count of 1 below holds.
            string proveedor = "clientes" + puerto;
            int errores;
            object owner = null;
            Assert.Equal(DBNull.Value, proac.AS_ApplyUpdates(proveedor, new object[] { 1, "Ana" }, 0, out errores, ref owner));

            int recibidos;
            object parametros = DBNull.Value;
            var registros = (object[])proac.AS_GetRecords(proveedor, 10, out recibidos, 0, null, ref parametros, ref owner);
            Assert.Equal(1, recibidos);
            // The stored delta itself is the record.
            Assert.Equal(new object[] { 1, "Ana" }, (object[])registros.Single());

            // Provider names arrive as one comma-joined string.
            Assert.Contains(proveedor, ((string)proac.AS_GetProviderNames()).Split(','));

            Demorar("AS_ApplyUpdates");
            Assert.Throws<COMException>(() => proac.AS_ApplyUpdates(proveedor, new object[] { 2, "Luis" }, 0, out errores, ref owner));
            Assert.Equal(1, recibidas);
        }

        [Fact]
        public void DataSnap_ExecuteGetParamsRowRequestYDataRequest()
        {
            Ingresar();
            string proveedor = "pedidos" + puerto;
            // AS_Execute stores Params by provider name, and AS_GetParams returns it unchanged.
            object parametros = new object[] { 3, "x" };
            object owner = null;
            proac.AS_Execute(proveedor, "UPDATE pedidos SET estado = :estado", ref parametros, ref owner);
            Assert.Equal(new object[] { 3, "x" }, (object[])proac.AS_GetParams(proveedor, ref owner));

            Assert.Equal(new object[] { 7 }, (object[])proac.AS_RowRequest(proveedor, new object[] { 7 }, 0, ref owner));
            Assert.Equal(new object[] { "d" }, (object[])proac.AS_DataRequest(proveedor, new object[] { "d" }));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            proac.Dispose();
            object salida;
            // After Dispose the closed channel makes any call throw COMException.
            Assert.Throws<COMException>(() => proac.Generic(new object[] { "a" }, out salida));
        }
    }
}
