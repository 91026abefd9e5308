// Stand-in for the application server: it serves the contract in src/ServiceReference/IProacWcfService.cs
// so that KNmProac can run here, and is not that server. It runs no SQL and keeps its records in memory.
namespace ProacServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using KactusDiscovery;
    using KNmProacBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ProacService : IProacWcfService
    {
        static string g_usuario;
        static string g_clave;
        static readonly Dictionary<string, List<object>> g_registros = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> g_parametros = new Dictionary<string, object>();
        /// <summary>
        /// The program codes that ActualizarSalidas received, in order.
        /// </summary>
        public static readonly List<string> Salidas = new List<string>();
        /// <summary>
        /// When set, it gets the name of each call of a logged-in session before the call is
        /// answered; tests use it to count calls and to slow the server down.
        /// </summary>
        public static Action<string> AlRecibir;

        string usuario;
        string empresa;

        /// <summary>
        /// Opens the host at net.tcp://127.0.0.1:port/KNmProacWCF; its logins take user and password.
        /// </summary>
        public static ServiceHost Iniciar(int port, string user, string password)
        {
            g_usuario = user;
            g_clave = password;
            var host = new ServiceHost(typeof(ProacService));
            TiposConocidos.Aplicar(host.AddServiceEndpoint(typeof(IProacWcfService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/KNmProacWCF"));
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            var host = Iniciar(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("ProacServer en net.tcp://127.0.0.1:" + args[0] + "/KNmProacWCF; Enter para terminar");
            Console.ReadLine();
            host.Close();
        }

        static string Texto(object valor)
        {
            var arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
        }

        /// <summary>
        /// Prints the call, and ends it with a fault when the session has not logged in.
        /// </summary>
        void Registrar(string operacion, params object[] datos)
        {
            Console.WriteLine(operacion + " " + string.Join(" ", datos.Select(Texto)));
            if (usuario == null)
            {
                throw new FaultException(operacion + ": la sesión no ha ingresado; llame primero a ProgramLogin");
            }
            var alRecibir = AlRecibir;
            if (alRecibir != null)
            {
                alRecibir(operacion);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string password = pDataIN != null && pDataIN.Length > 1 ? pDataIN[1] as string : null;
            Console.WriteLine("ProgramLogin " + user);
            if (string.IsNullOrEmpty(user) || user != g_usuario || password != g_clave)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN);
            pDataOUT = new object[] { usuario }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)(empresa + "/" + programa)).ToArray();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
            lock (Salidas)
            {
                Salidas.Add(pStCodProg);
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN);
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public int ExecRemoteFunction(string FunctionName, object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Registrar("ExecRemoteFunction", FunctionName, pDataIn);
            if (string.IsNullOrEmpty(FunctionName))
            {
                pDataOut = new object[0];
                pStError = "Falta el nombre de la función";
                return 1;
            }
            pDataOut = new object[] { FunctionName }.Concat(pDataIn).ToArray();
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta);
            lock (g_registros)
            {
                if (!g_registros.ContainsKey(ProviderName))
                {
                    g_registros[ProviderName] = new List<object>();
                }
                g_registros[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, CommandText, Params);
            object[] registros;
            lock (g_registros)
            {
                List<object> lista;
                registros = g_registros.TryGetValue(ProviderName, out lista) ? lista.Take(Count).ToArray() : new object[0];
            }
            RecsOut = registros.Length;
            return registros;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (g_registros)
            {
                return string.Join(",", g_registros.Keys);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params);
            lock (g_parametros)
            {
                g_parametros[ProviderName] = Params;
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            lock (g_parametros)
            {
                object parametros;
                return g_parametros.TryGetValue(ProviderName, out parametros) ? parametros : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return Data;
        }
    }
}
