namespace KNmProacBD.Tests
{
    using System;
    using System.Runtime.InteropServices;
    using Xunit;

    /// <summary>
    /// The error paths that the jobs rest on: reconnect and re-login, faults, and casts.
    /// </summary>
    public class ErroresTests : ServidorDePrueba
    {
        [Fact]
        public void Reconexion_RepiteElIngresoEnElCanalNuevo()
        {
            Ingresar();
            int recibidos;
            object parametros = DBNull.Value;
            object owner = null;
            object salida;
            string error;

            Reiniciar();
            Assert.IsType<object[]>(proac.AS_GetRecords("vacio", 10, out recibidos, 0, "", ref parametros, ref owner));

            Reiniciar();
            // Under Mono the first call after the restart times out: the session is rebuilt, and
            // the statement is not sent again.
            Assert.Throws<COMException>(() => proac.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            proac.Generic(new object[] { "a" }, out salida);
            Assert.Equal(new object[] { "ana", "a" }, (object[])salida);

            Reiniciar();
            Assert.Throws<COMException>(() => proac.Generic(new object[] { "a" }, out salida));
        }

        [Fact]
        public void SinIngreso_FallaConElTextoDelServidor()
        {
            var ex = Assert.Throws<COMException>(() => proac.BuscarFechaServidor());
            Assert.Contains("no ha ingresado", ex.Message);
        }

        [Fact]
        public void ValorQueNoEsArreglo_DataRequestNoLoConvierte()
        {
            Ingresar();
            Assert.Throws<InvalidCastException>(() => proac.AS_DataRequest("clientes", 5));
            object salida;
            string error;
            Assert.Throws<COMException>(() => proac.EjecutarSQL(5, out salida, out error));
        }
    }
}
