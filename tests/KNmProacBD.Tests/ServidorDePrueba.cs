[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace KNmProacBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.ServiceModel;
    using System.Threading;
    using ProacServer;
    using Xunit;

    /// <summary>
    /// Starts the stand-in server on a free loopback port for each test, and a KNmProac joined to it
    /// through Set_Appserver, as a COM client does.
    /// </summary>
    public abstract class ServidorDePrueba : IDisposable
    {
        protected readonly int puerto;
        protected ServiceHost host;
        protected readonly KNmProac proac = new KNmProac();
        protected int recibidas;

        protected ServidorDePrueba()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = ProacService.Iniciar(puerto, "ana", "secreto");
            proac.Set_Appserver("127.0.0.1", puerto.ToString());
        }

        protected int Ingresar(string clave, out object usuario, out string error)
        {
            return proac.ProgramLogin(new object[] { "ana", clave }, out usuario, out error);
        }

        protected void Ingresar()
        {
            object usuario;
            string error;
            Assert.Equal(0, Ingresar("secreto", out usuario, out error));
        }

        protected void Reiniciar()
        {
            host.Close();
            host = ProacService.Iniciar(puerto, "ana", "secreto");
        }

        /// <summary>
        /// Makes the stand-in server take longer over operacion than the current channel waits for
        /// it, and counts in recibidas how often the server receives it.
        /// </summary>
        protected void Demorar(string operacion)
        {
            var canal = (IContextChannel)typeof(KNmProac).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proac);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            ProacService.AlRecibir = recibida =>
            {
                if (recibida == operacion)
                {
                    Interlocked.Increment(ref recibidas);
                    Thread.Sleep(TimeSpan.FromSeconds(2));
                }
            };
        }

        public void Dispose()
        {
            ProacService.AlRecibir = null;
            host.Abort();
        }
    }
}
