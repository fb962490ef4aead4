// Stand-in for the application server behind IBridgeWcfService: the real server is another
// program that can't be had here. It keeps providers' records in memory and answers each call
// from its inputs, printing one line per call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmConcnBD.ServiceReference;

namespace KNmConcnWCF
{
    public static class StandInServer
    {
        /// <summary>Opens the service at net.tcp://localhost:{port}/KNmConcnWCF.</summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(StandInService));
            host.AddServiceEndpoint(typeof(IBridgeWcfService), new NetTcpBinding(SecurityMode.None),
                                    "net.tcp://localhost:" + port + "/KNmConcnWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("KNmConcnWCF stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class StandInService : IBridgeWcfService
    {
        /// <summary>Records by provider name, shared by all sessions; a data packet is UTF-8 text, one record a line.</summary>
        static readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();

        bool loggedIn;
        string company = "";

        static string Show(object value)
        {
            if (value == null) return "null";
            if (value is byte[]) return "\"" + Encoding.UTF8.GetString((byte[])value).Replace("\n", "\\n") + "\"";
            if (value is object[]) return "[" + string.Join(", ", ((object[])value).Select(Show)) + "]";
            return value.ToString();
        }

        void Call(string operation, params object[] inputs)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", inputs.Select(Show)) + ")");
            if (!loggedIn)
            {
                throw new FaultException("A login is required before " + operation);
            }
        }

        static List<string> Records(string provider)
        {
            List<string> records;
            if (!Providers.TryGetValue(provider, out records))
            {
                Providers[provider] = records = new List<string>();
            }
            return records;
        }

        static string[] Lines(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (Providers) Records(ProviderName).AddRange(Lines(Delta));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (Providers)
            {
                var records = Records(ProviderName);
                var sent = Count == -1 ? records : records.Take(Count).ToList();
                RecsOut = sent.Count;
                return Encoding.UTF8.GetBytes(string.Join("\n", sent));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (Providers) return string.Join(",", Providers.Where(p => p.Value.Count > 0).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            lock (Providers) return Records(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            lock (Providers) return Records(ProviderName).Contains(Lines(Row).FirstOrDefault()) ? Row : null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (Providers) Records(ProviderName).Add(CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Show(pDataIN) + ")");
            var user = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = null;
            if (string.IsNullOrEmpty(user))
            {
                pStError = "A user is required to log in";
                return 1;
            }
            pDataOUT = new object[] { user };
            pStError = "";
            loggedIn = true;
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataOUT.Length;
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
            pDataOUT = pArrPrograma.Select(code => (object)(company + "/" + code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            var statement = Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            if (string.IsNullOrEmpty(statement))
            {
                pStError = "An empty statement can't be executed";
                return 1;
            }
            pDataOUT = new object[] { statement };
            pStError = "";
            return 0;
        }
    }
}
