namespace AcRemoveApplicationsAEC.CODService {
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CODService.ICODService")]
    public interface ICODService {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICODService/killLicenseUsage", ReplyAction="http://tempuri.org/ICODService/killLicenseUsageResponse")]
        void killLicenseUsage(string _toolID, string _toolName, string _acadVersion, string _machineID, string _key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICODService/registerTool", ReplyAction="http://tempuri.org/ICODService/registerToolResponse")]
        int registerTool(string _toolName, string _acadVersion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICODService/isExecutable", ReplyAction="http://tempuri.org/ICODService/isExecutableResponse")]
        bool isExecutable(string _machineId, string _name, string _domain, string _os, string _key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICODService/getActiveTestLicenseKey", ReplyAction="http://tempuri.org/ICODService/getActiveTestLicenseKeyResponse")]
        string getActiveTestLicenseKey(string _machineId, string _key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICODService/activateLicense", ReplyAction="http://tempuri.org/ICODService/activateLicenseResponse")]
        bool activateLicense(string _machineId, string _name, string _domain, string _os, string _key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICODService/getUpdateLocation", ReplyAction="http://tempuri.org/ICODService/getUpdateLocationResponse")]
        string getUpdateLocation(int productID, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICODService/addCompany", ReplyAction="http://tempuri.org/ICODService/addCompanyResponse")]
        bool addCompany(string _name, string _ort, string _ansprechpartner, string _email, bool _doAdvertise, string _key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICODService/getLicenseInfo", ReplyAction="http://tempuri.org/ICODService/getLicenseInfoResponse")]
        System.Collections.Generic.Dictionary<string, string> getLicenseInfo(string _key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICODService/getCompany", ReplyAction="http://tempuri.org/ICODService/getCompanyResponse")]
        System.Collections.Generic.Dictionary<string, string> getCompany(string _key);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CODServiceClient : System.ServiceModel.ClientBase<AcRemoveApplicationsAEC.CODService.ICODService>, AcRemoveApplicationsAEC.CODService.ICODService {
        
        public CODServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void killLicenseUsage(string _toolID, string _toolName, string _acadVersion, string _machineID, string _key) {
            base.Channel.killLicenseUsage(_toolID, _toolName, _acadVersion, _machineID, _key);
        }
        
        public int registerTool(string _toolName, string _acadVersion) {
            return base.Channel.registerTool(_toolName, _acadVersion);
        }
        
        public bool isExecutable(string _machineId, string _name, string _domain, string _os, string _key) {
            return base.Channel.isExecutable(_machineId, _name, _domain, _os, _key);
        }
        
        public string getActiveTestLicenseKey(string _machineId, string _key) {
            return base.Channel.getActiveTestLicenseKey(_machineId, _key);
        }
        
        public bool activateLicense(string _machineId, string _name, string _domain, string _os, string _key) {
            return base.Channel.activateLicense(_machineId, _name, _domain, _os, _key);
        }
        
        public string getUpdateLocation(int productID, string version) {
            return base.Channel.getUpdateLocation(productID, version);
        }
        
        public bool addCompany(string _name, string _ort, string _ansprechpartner, string _email, bool _doAdvertise, string _key) {
            return base.Channel.addCompany(_name, _ort, _ansprechpartner, _email, _doAdvertise, _key);
        }
        
        public System.Collections.Generic.Dictionary<string, string> getLicenseInfo(string _key) {
            return base.Channel.getLicenseInfo(_key);
        }
        
        public System.Collections.Generic.Dictionary<string, string> getCompany(string _key) {
            return base.Channel.getCompany(_key);
        }
    }
}
