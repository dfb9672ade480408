// Stand-in for the Kactus application server (the product's back end, which runs its database work
// and can't be had here). It serves IKGnPafexWCF over net.tcp so that KGnPafex can be run and tested;
// every answer is computed from the call and from what it holds in memory.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using KGnPafexBD.ServiceReference;

namespace KGnPafexWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KGnPafexWCF : IKGnPafexWCF
    {
        // Lo que el servidor ha recibido, para que las pruebas lo lean.
        public static readonly ConcurrentQueue<string> Salidas = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<object> RMT = new ConcurrentQueue<object>();
        private static readonly ConcurrentDictionary<string, byte[]> paquetes = new ConcurrentDictionary<string, byte[]>();

        private string usuario;
        private object empresa;

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KGnPafexWCF));
            host.AddServiceEndpoint(typeof(IKGnPafexWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/KGnPafexWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            ServiceHost host = Abrir(puerto);
            Console.WriteLine("KGnPafexWCF escuchando en net.tcp://localhost:" + puerto + "/KGnPafexWCF; Enter para terminar");
            Console.ReadLine();
            host.Close();
        }

        private static void Log(string llamada)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + llamada);
        }

        private static byte[] Paquete(string ProviderName)
        {
            byte[] paquete;
            if (!paquetes.TryGetValue(ProviderName, out paquete))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return paquete;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates " + ProviderName);
            byte[] delta = (byte[])Delta;
            paquetes.AddOrUpdate(ProviderName, delta, (n, p) => p.Concat(delta).ToArray());
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords " + ProviderName);
            byte[] paquete = Paquete(ProviderName);
            RecsOut = paquete.Length;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest " + ProviderName);
            return string.Join(",", Data) + ":" + Paquete(ProviderName).Length;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join(",", paquetes.Keys.OrderBy(n => n));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams " + ProviderName);
            return ProviderName + ":" + Paquete(ProviderName).Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest " + ProviderName);
            OwnerData = RequestType;
            return Paquete(ProviderName);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute " + ProviderName);
            Params = CommandText + ":" + Paquete(ProviderName).Length;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin " + pDataIN[0]);
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario y contraseña son obligatorios";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic");
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas " + pStCodProg);
            Salidas.Enqueue(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(p => (object)("/kactus/" + pStTipUsua + "/" + pStCodUsua + "/" + p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT");
            foreach (object dato in pDataIN) RMT.Enqueue(dato);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa " + pDataIN[0]);
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL");
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pDataOUT = new object[] { usuario, pDataIN[0] };
            pStError = "";
            return 0;
        }
    }
}
