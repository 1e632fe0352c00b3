using System;
using System.ServiceModel;

namespace AcRemoveApplicationsAEC.CODOnlineServiceClient {
    /// <summary>
    /// Verbindungsdaten des COD-Lizenzservers; die Adresse aus der Einstellung COD_SERVICE_ADDRESS.
    /// </summary>
    public static class Connector {
        public static BasicHttpBinding ConfigBinding() {
            return new BasicHttpBinding();
        }
        public static EndpointAddress Address() {
            return new EndpointAddress(Environment.GetEnvironmentVariable("COD_SERVICE_ADDRESS") ?? "http://localhost:8733/CODService");
        }
    }
}
