// Stand-in for System.Management (Windows' WMI), which can't be had here: Mono's own assembly
// throws NotImplementedException. Each class has one instance, each property answering this
// machine's name.
using System;
using System.Collections.Generic;

namespace System.Management {
    public class ManagementClass {
        public ManagementClass(string _path) { }
        public ManagementObjectCollection GetInstances() { return new ManagementObjectCollection { new ManagementObject() }; }
    }
    public class ManagementObjectCollection : List<ManagementObject> { }
    public class ManagementObject {
        public object GetPropertyValue(string _propertyName) { return Environment.MachineName; }
    }
}
