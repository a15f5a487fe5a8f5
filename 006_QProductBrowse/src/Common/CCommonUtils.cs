/*
 * Static helpers used across the browser: language numbers become culture codes, enum names become
 * plain identifiers, strings are hashed with SHA-256, and exception details are appended to a
 * daily log in the temp folder. It also localizes system and process names from resources,
 * computes connection areas, and keeps a per-user id in the registry. currentUserId is built on
 * the two registry helpers, and localizedProcessName passes its supply and exhaust cases to
 * localizedSystemName.
 */
using System;
using System.Linq;
using System.Text;
using TorviLix;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Windows.Interop;
using System.Windows;
using QProductBrowse.Properties;
using Microsoft.Win32;

namespace QProductBrowse.Common
{
    internal static class CCommonUtils
    {
        public static string getLanguageCode(int langNo)
        {
            // Any number not listed falls back to "en", the same result as 1512.
            switch (langNo)
            {
                case 1512: // Britain
                    return "en";
                case 1513: // Germany
                    return "de";
                case 1515: // France
                    return "fr";
                case 1528: // Russia
                    return "ru";
                case 1539: // China
                    return "zh-CN";
                default:
                    return "en";
            }
        }

        public static string partClassNonLocalizedIdentifier(partClassId pcId)
        {
            string pcIdStr = pcId.ToString();
            // Takes the first uppercase character and looks up its first position, which is the
            // same character's index. With no uppercase character, FirstOrDefault gives 0 and the
            // whole name is kept. For example, "xyzPart" gives index 3 and returns "Part".
            int uppIndex = pcIdStr.ToArray().Where(ch => Char.IsUpper(ch)).Select(ch => pcIdStr.IndexOf(ch)).FirstOrDefault();

            return pcIdStr.Substring(uppIndex);
        }
        public static string disciplineNonLocalizedIdentifier(disciplineId disId)
        {
            string disStr = disId.ToString();
            // With no underscore, FirstOrDefault gives 0, and the increment below then drops only
            // the first character. For example, "ab_Cd_Ef" gives index 2, then 3, then "Cd_Ef",
            // which returns as "Cd Ef".
            int underscoreIndex = disStr.ToArray().Where(ch => ch == '_').Select(ch => disStr.IndexOf(ch)).FirstOrDefault();
            underscoreIndex++;
            string tmp = disStr.Substring(underscoreIndex);
            
            return tmp.Replace('_', ' ');
        }

        public static string createHash(string source)
        {
            StringBuilder sBuilder = new StringBuilder();
            // The hash is taken over the UTF-8 bytes, and its 32 bytes become 64 lowercase hex
            // characters, two per byte.
            byte[] data = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(source));

            foreach (byte b in data)
                sBuilder.Append(b.ToString("x2"));
            
            return sBuilder.ToString();
        }

        public static bool logException(Exception ex)
        {
            string fileName = Path.GetTempPath();
            if (string.IsNullOrEmpty(fileName)) return false;
            // GetTempPath ends with a separator, so plain concatenation is enough. Each day gets
            // its own file, and entries are appended to it.
            fileName += DateTime.Now.ToString("yyyy-MM-dd") + "_MC_Product_Browser_err.log";

            try
            {
                using (StreamWriter sw = File.AppendText(fileName))
                {
                    sw.Write("\r\nLog Entry : ");
                    sw.WriteLine("{0} / {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                    sw.WriteLine("  :");
                    sw.WriteLine("  : - Exception -");
                    sw.WriteLine("  : {0}", ex.GetType().Namespace + "." + ex.GetType().Name);
                    sw.WriteLine("  : {0}", ex.Message);
                    sw.WriteLine("  : {0}", ex.StackTrace);
                    if(ex.InnerException != null)
                    {
                        sw.WriteLine("    :");
                        sw.WriteLine("    : - Inner exception -");
                        sw.WriteLine("    : {0}", ex.InnerException.GetType().Namespace + "." + ex.InnerException.GetType().Name);
                        sw.WriteLine("    : {0}", ex.InnerException.Message);
                        sw.WriteLine("    : {0}", ex.InnerException.StackTrace);
                    }
                    sw.WriteLine("  :");
                    sw.WriteLine("  : - Call stack -");
                    // A new StackTrace records the path that led to this logging call, not the
                    // exception's own stack.
                    sw.WriteLine("  : {0}", new StackTrace().ToString());
                    sw.WriteLine("------------------------------------------------------------------------------------");

                    sw.Close();
                }

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static string localizedSystemName(systemTypeId sysId)
        {
            switch(sysId)
            {
                case systemTypeId.SupplyAir:
                    return Resources.System_SupplyAir;
                case systemTypeId.Exhaust:
                    return Resources.System_Exhaust;
                default:
                    return Resources.System_default;
            }
        }
        public static string localizedProcessName(processId prId)
        {
            switch(prId)
            {
                case processId.General:
                    return Resources.Process_General;
                case processId.Ventilation:
                    return Resources.Process_Ventilation;
                case processId.Heating:
                    return Resources.Process_Heating;
                case processId.Cooling:
                    return Resources.Process_Cooling;
                case processId.Supply:
                    return localizedSystemName(systemTypeId.SupplyAir);
                case processId.Exhaust:
                    return localizedSystemName(systemTypeId.Exhaust);
                default:
                    return Resources.Process_None;
            }
        }

        /// <summary>
        /// An extension method on a connection size, with each dimension divided by 1000 before
        /// use. A rectangular 500 by 200 gives 0.5 * 0.2 = 0.1. A round connection takes width as
        /// its diameter, so 200 gives π/4 * 0.2² ≈ 0.0314.
        /// </summary>
        public static double area_m2(this CConnectionSize connSize)
        {
            if (connSize == null) throw new ArgumentNullException("connSize");

            if(connSize.isRectangular())
                return (((double)connSize.width) / 1000.0) * (((double)connSize.height) / 1000.0);
            else
            {
                double valInMeter = ((double)connSize.width) / 1000.0;
                return Math.PI / 4.0 * valInMeter * valInMeter;
            }
        }

        internal static string mainRegistryKey() { return @"HKEY_CURRENT_USER\Software\Welvidor Oy"; }

        internal static string userIdRegistryValue() { return "Id"; }

        internal static string telemetrySwRegistryValue() { return "TelemetryEnabled"; }

        public static bool readStringFromRegistry(string keyName, string valueName, out string value)
        {
            value = null;
            try
            {
                // GetValue returns the null default when the key or value is absent. A value that
                // isn't a string fails the cast, and the catch turns that into false.
                string tmpValue = (string)Registry.GetValue(keyName, valueName, null);
                if (tmpValue != null)
                {
                    value = tmpValue.Clone().ToString();
                    return true;
                }
            }
            catch (Exception) { return false; }

            return false;
        }
        public static bool writeStringToRegistry(string keyName, string valueName, string value)
        {
            try
            {
                // Registry.SetValue creates the key when it doesn't exist. Any exception is
                // reported only as false.
                Registry.SetValue(keyName, valueName, value);
            }
            catch (Exception) { return false; }
            
            return true;
        }


        public static string currentUserId()
        {
            string keyName = mainRegistryKey();
            string valueName = userIdRegistryValue();
            string generatedId;

            // A stored non-empty id is reused, so the same user keeps the same id across runs.
            if (readStringFromRegistry(keyName, valueName, out generatedId) == true && string.IsNullOrEmpty(generatedId) == false)
            {
                return generatedId;
            }
            else
            {
                Guid g = Guid.NewGuid();

                // The new GUID is read back after writing, so the returned text matches what is
                // stored. If the write fails, the earlier read has left generatedId null, and null
                // is returned.
                if (writeStringToRegistry(keyName, valueName, g.ToString()) == true)
                {
                    readStringFromRegistry(keyName, valueName, out generatedId);
                }

                return generatedId;
            }
        }
    }
}
