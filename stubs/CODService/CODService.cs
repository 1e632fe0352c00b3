// Stand-in for the COD licence server, which can't be had here: hosts the project's ICODService
// at Connector.Address() (setting COD_SERVICE_ADDRESS) with Connector.ConfigBinding() and runs
// until it is ended. It knows no licence and always refuses one.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using AcRemoveApplicationsAEC.CODOnlineServiceClient;
using AcRemoveApplicationsAEC.CODService;

namespace CODServiceStandIn {
    public class CODService : ICODService {
        // WCF makes a new service object per call: the tool ids live on in here
        private static readonly Dictionary<string, int> toolIds = new Dictionary<string, int>();

        public static ServiceHost Start() {
            ServiceHost host = new ServiceHost(typeof(CODService));
            host.AddServiceEndpoint(typeof(ICODService), Connector.ConfigBinding(), Connector.Address().Uri);
            host.Open();
            return host;
        }
        public static void Main() {
            Start();
            Console.WriteLine("COD-Lizenzserver (Platzhalter) unter " + Connector.Address().Uri);
            Thread.Sleep(Timeout.Infinite);
        }

        public int registerTool(string _toolName, string _acadVersion) {
            lock (toolIds) {
                string tool = _toolName + "|" + _acadVersion;
                if (!toolIds.ContainsKey(tool)) {
                    toolIds[tool] = toolIds.Count + 1;
                }
                return toolIds[tool];
            }
        }
        public void killLicenseUsage(string _toolID, string _toolName, string _acadVersion, string _machineID, string _key) { }
        public bool isExecutable(string _machineId, string _name, string _domain, string _os, string _key) { return false; }
        public string getActiveTestLicenseKey(string _machineId, string _key) { return ""; }
        public bool activateLicense(string _machineId, string _name, string _domain, string _os, string _key) { return false; }
        public string getUpdateLocation(int productID, string version) { return ""; }
        public bool addCompany(string _name, string _ort, string _ansprechpartner, string _email, bool _doAdvertise, string _key) { return false; }
        public Dictionary<string, string> getLicenseInfo(string _key) { throw new FaultException("Lizenz unbekannt"); }
        public Dictionary<string, string> getCompany(string _key) { throw new FaultException("Lizenz unbekannt"); }
    }
}
