/*
 * Builds a machine key string from this computer's hardware and later checks whether a stored key
 * still matches the machine it runs on. GetID tries a network adapter address first, then the
 * first processor UniqueId reported by WMI, and otherwise a fixed literal. It writes the result as
 * "IDT=<kind>,SCH=<value>". IsValidKey parses that same format and routes the value to the
 * matching check: MacIsFromThisPC, CpuIdInternalIsFromThisPC, or a literal comparison. No state is
 * kept between calls; every check queries the system afresh.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Management;

namespace Melmelix.Logic
{
	class Identification
	{

        /// <summary>
        /// Reads the baseboard serial through WMI, connecting to root\cimv2 on the local machine
        /// addressed by its own name. It returns the trimmed serial only if IsValidMotherBoardID
        /// accepts it; a missing or rejected serial yields an empty string.
        /// </summary>
        private static string FetchMotherboardIdInternal()
        {
            try
            {
                ManagementScope scope =
        new ManagementScope("\\\\" + Environment.MachineName + "\\root\\cimv2");
                scope.Connect();

                string str = "";

                // The path selects the single Win32_BaseBoard instance by its Tag key value, so no
                // enumeration of instances is needed.
                using (ManagementObject wmiClass = new ManagementObject(scope,
                                    new ManagementPath("Win32_BaseBoard.Tag=\"Base Board\""),
                                    new ObjectGetOptions()))
                {
                    object value = wmiClass["SerialNumber"];
                    if (value != null)
                    {
                        string zw = value.ToString().Trim();
                        if (IsValidMotherBoardID(zw))
                        {
                            str = zw;
                        }
                    }
                }
                return str;
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Diese Exception einfach nach oben weitergeben.
                throw;
            }
            catch
            {
                // andere exception mit dieser Methode abfangen
            }
            // Reached only when an exception other than ThreadAbortException was swallowed above,
            // so callers see an empty string instead of an error.
            return "";
        }

        /// <summary>
        /// Rejects null, anything shorter than five characters once dots, spaces and tabs are
        /// removed, and any string that contains or starts with one of the listed fragments. Letter
        /// fragments are compared on the upper-cased text. Example: "12.34 5" shrinks to "12345"
        /// and passes the length test, but is rejected for containing "2345". "ABC123XYZ" passes
        /// every test and is accepted.
        /// </summary>
        public static bool IsValidMotherBoardID(string value) 
        {
            if (value == null)
            {
                return false;
            }
            string newVal = value.Trim();
            // The length check uses a copy with dots, spaces and tabs removed, while the fragment
            // checks use newVal with those characters still in place.
            return newVal.Replace(".", "").Replace(" ", "").Replace("\t", "").Trim().Length >= 5
                && !(       newVal.ToUpper().Contains("BASE")
                    || newVal.Contains("2345")
                    || newVal.ToUpper().StartsWith("TO BE")
                    || newVal.ToUpper().StartsWith("NONE")
                    || newVal.ToUpper().StartsWith("N/A")
                    || newVal.ToUpper().Contains("SERIAL")
                    || newVal.ToUpper().Contains("OEM")
                    || newVal.ToUpper().Contains("AAAAA")
                    || newVal.ToUpper().Contains("ABCDE")
                    || newVal.ToUpper().Contains("XXXXX")
                    || newVal.ToUpper().Contains("NOT")
                    || newVal.ToUpper().StartsWith("00000"));
        }

        /// <summary>
        /// Returns the UniqueId of the first Win32_Processor instance whose UniqueId property is
        /// present and non-null, or an empty string when none has one. Only ThreadAbortException is
        /// caught here, so any other WMI error reaches the caller, including GetID.
        /// </summary>
        private static string FetchCpuIdInternal()
        {
            try
            { 
                using (ManagementClass mc = new ManagementClass("Win32_Processor"))
                {
                    using (ManagementObjectCollection moc = mc.GetInstances())
                    {
                        foreach (ManagementObject mo in moc)
                        {
                            if (mo.Properties["UniqueId"] != null && mo.Properties["UniqueId"].Value != null)
                            {
                                return mo.Properties["UniqueId"].Value.ToString();
                            }
                            mo.Dispose();
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            return "";
        }

        /// <summary>
        /// Compares ID with the UniqueId of the first processor that reports one; later processors
        /// are never consulted. The comparison is ordinal and case-sensitive, as string.Equals is.
        /// The result is false when no processor reports a UniqueId.
        /// </summary>
        private static bool CpuIdInternalIsFromThisPC(string ID)
        {
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_Processor"))
                {
                    using (ManagementObjectCollection moc = mc.GetInstances())
                    {
                        foreach (ManagementObject mo in moc)
                        {
                            if (mo.Properties["UniqueId"] != null && mo.Properties["UniqueId"].Value != null)
                            {
                                return mo.Properties["UniqueId"].Value.ToString().Equals(ID);
                            }
                            mo.Dispose();
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns the MacAddress of the first WMI network adapter configuration that has one, in
        /// WMI's own text form, or an empty string. No adapter type or description filter is
        /// applied here, unlike FecthMACAddressInternal.
        /// </summary>
        private static string FecthMACAddressInternalOld()
        {
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    using (ManagementObjectCollection moc = mc.GetInstances())
                    {
                        if (moc != null)
                        {
                            foreach (ManagementObject objMO in moc)
                            {
                                if (objMO["MacAddress"] != null)
                                {
                                    return objMO["MacAddress"].ToString();
                                }
                                objMO.Dispose();
                            }
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            return "";
        }
        /// <summary>
        /// Scans non-loopback adapters and returns the address of the first one whose description
        /// does not contain "virtual" in any letter case. The text comes from
        /// PhysicalAddress.ToString(): hex digits without separators, such as "001122334455".
        /// Adapters with an empty address are skipped, and any exception ends the scan with an
        /// empty string.
        /// </summary>
        private static string FecthMACAddressInternal()
        {
            try
            {
                foreach (NetworkInterface ni in  NetworkInterface.GetAllNetworkInterfaces().Where(c=> c.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                {

                    if (!ni.Description.ToLower().Contains("virtual"))
                    {
                        var zw = ni.GetPhysicalAddress().ToString();
                        if (!string.IsNullOrEmpty(zw))
                        {
                            return zw;
                        }
                    }

                }
                
            }
            catch
            {
            }
            return "";
        }


        /// <summary>
        /// Checks the given text against every non-loopback adapter, including virtual ones that
        /// FecthMACAddressInternal skips, so a match does not depend on which adapter is listed
        /// first. Matching is exact on the separator-free form, so "00-11-22-33-44-55" would not
        /// match. Any exception yields false.
        /// </summary>
        public static bool MacIsFromThisPC(string mac)
        {
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces().Where(c=> c.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                {
                    var zw = ni.GetPhysicalAddress().ToString();
                    if (!string.IsNullOrEmpty(zw) && zw.Equals(mac))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// WMI variant of MacIsFromThisPC that compares against each adapter configuration's
        /// MacAddress in WMI's text form. mac must not be null, since mac.Equals is called on it
        /// and only ThreadAbortException is caught.
        /// </summary>
        public static bool MacIsFromThisPCOld(string mac)
        {
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    using (ManagementObjectCollection moc = mc.GetInstances())
                    {
                        if (moc != null)
                        {
                            foreach (ManagementObject objMO in moc)
                            {
                                // string.Equals(object) is true only when the WMI value is a
                                // string with identical characters.
                                if (objMO["MacAddress"] != null && mac.Equals(objMO["MacAddress"]))
                                {
                                    return true;
                                }
                                objMO.Dispose();
                            }
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            return false;
        }

        /// <summary>
        /// Parses a key made by GetID and checks it against this machine: the text is split on
        /// commas and the first four characters are cut from each of the first two parts. A null
        /// key, fewer than two parts, or a part shorter than four characters throws inside the try;
        /// the error is logged and the result is false. An unknown kind such as "IDT=XYZ" falls out
        /// of the switch and also returns false.
        /// </summary>
        public static bool IsValidKey(string keytext, bool quit = false)
        {
            try
            {
                string[] zw = keytext.Split(new[] { ',' });
                string id = zw[0].Substring(4); // z.B. "IDT=MAC" ergibt "MAC"
                string sch = zw[1].Substring(4);// z.B. "SCH=001122334455" ergibt sch=001122334455

                switch (id)
                {
                    case "MAC":
                        return MacIsFromThisPC(sch);
                    case "CPU":
                        return CpuIdInternalIsFromThisPC(sch);
                    // The RND kind is satisfied by the fixed literal alone, independent of any
                    // hardware value.
                    case "RND":
                        return sch.Equals("SoEinMist");
                }
            }
            catch (Exception ex)
            {
                Logging.Log("Fehler beim Verarbeiten des Rechnerschlüssel", LogLevel.Error, ex);
            }
            return false;
        }
        /// <summary>
        /// Builds the key in the order adapter address, processor UniqueId, fixed literal, so the
        /// recorded kind names the first source that produced a non-empty value. IsValidKey must
        /// receive the string unchanged. An exception from FetchCpuIdInternal is not caught here
        /// and propagates to the caller.
        /// </summary>
        public static string GetID()
        {
            var zw = FecthMACAddressInternal();
            if (!string.IsNullOrEmpty(zw))
            {
                return "IDT=MAC" + "," + "SCH=" + zw;
            }

            zw = FetchCpuIdInternal();
            if (!string.IsNullOrEmpty(zw))
            {
                return "IDT=CPU" + "," + "SCH=" + zw;
            }

            return "IDT=RND" + "," + "SCH=SoEinMist";
        }
    }

}
