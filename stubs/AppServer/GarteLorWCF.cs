// Stand-in for the application server, which can't be had here: a plain net.tcp service of the
// IGarteLorWCF contract that answers from what each call sends, so GarteLor's jobs run end to end.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using ObteMex.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class GarteLorWCF : IGarteLorWCF
    {
        /// <summary>One line for each call served, so a test can see what reached the server.</summary>
        public static readonly List<string> Calls = new List<string>();

        private static readonly string[] Providers = { "Empleados", "Empresas" };

        private string usuario;
        private object empresa;

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(GarteLorWCF));
            host.AddServiceEndpoint(typeof(IGarteLorWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/GarteLorWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Open(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Show(object value)
        {
            if (value is byte[])
                return "byte[" + ((byte[])value).Length + "]";
            if (value is object[])
                return "[" + string.Join(", ", ((object[])value).Select(Show)) + "]";
            return value == null ? "null" : value.ToString();
        }

        /// <summary>Records the call; every operation but ProgramLogin needs a login in this session.</summary>
        private void Call(string operation, params object[] values)
        {
            string line = operation + "(" + string.Join(", ", values.Select(Show)) + ")";
            lock (Calls)
                Calls.Add(line);
            Console.WriteLine(line);
            if (usuario == null && operation != "ProgramLogin")
                throw new FaultException("Sesión no iniciada");
        }

        private void Provider(string operation, string name, params object[] values)
        {
            Call(operation, new object[] { name }.Concat(values).ToArray());
            if (!Providers.Contains(name))
                throw new FaultException("Proveedor desconocido: " + name);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", pDataIN);
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario, DateTime.Now };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(programa => (object)(pStCodUsua + "/" + programa)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = null;
            pStError = null;
            string sentencia = pDataIN[0] as string;
            if (string.IsNullOrEmpty(sentencia))
            {
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = new object[] { sentencia, empresa };
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", Providers);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Provider("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return Encoding.UTF8.GetBytes(string.Join(";", new object[] { ProviderName, CommandText }.Concat(Params)));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            byte[] delta = Delta as byte[];
            ErrorCount = delta == null || delta.Length == 0 ? 1 : 0;
            return null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Provider("AS_DataRequest", ProviderName, Data);
            return string.Join(";", Data);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Provider("AS_GetParams", ProviderName, OwnerData);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Provider("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            if (string.IsNullOrEmpty(CommandText))
                throw new FaultException("Comando vacío");
            Params = CommandText;
        }
    }
}
