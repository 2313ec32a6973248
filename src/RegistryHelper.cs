using Microsoft.Win32;
using RegFileParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace MergeRegisty
{
    public static class RegistryHelper
    {
        private const string Wow6432Node = "Wow6432Node";

        private static RegFileObject excludedRegfile = new RegFileObject("excludedOvverideRegs.reg");

        public static RegistryKey GetRegFromStr(string registryKeyText, bool create = true)
        {
            if (string.IsNullOrEmpty(registryKeyText))
                throw new ArgumentException("registryKeyText is null or emtry");

            var splits = registryKeyText.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            RegistryKey hive;

            if (splits[0].Equals("HKEY_LOCAL_MACHINE", StringComparison.CurrentCultureIgnoreCase))
            {
                hive = Registry.LocalMachine;
            }
            else if (splits[0].Equals("HKEY_CLASSES_ROOT", StringComparison.CurrentCultureIgnoreCase))
            {
                hive = Registry.ClassesRoot;
            }
            else if (splits[0].Equals("HKEY_CURRENT_USER", StringComparison.CurrentCultureIgnoreCase))
            {
                hive = Registry.CurrentUser;
            }
            else if (splits[0].Equals("HKEY_USERS", StringComparison.CurrentCultureIgnoreCase))
            {
                hive = Registry.Users;
            }
            else if (splits[0].Equals("HKEY_CURRENT_CONFIG", StringComparison.CurrentCultureIgnoreCase))
            {
                hive = Registry.CurrentConfig;
            }
            else
            {
                throw new Exception("Unknow key:" + registryKeyText);
            }

            return RecreateKeyStructure(hive, splits, create);
        }

        private static RegistryKey RecreateKeyStructure(RegistryKey registryKey, IEnumerable<string> keyNames, bool create)
        {
            var result = registryKey;
            foreach (var keyName in keyNames.Skip(1).Where(keyName => !keyName.Equals(Wow6432Node, StringComparison.CurrentCultureIgnoreCase)))
            {
                if (result != null)
                {
                    var parent = result;
                    if (create)
                        result = result.CreateSubKey(keyName);
                    else
                        result = result.OpenSubKey(keyName);
                    if (parent != registryKey)
                        parent.Dispose();
                }
                else break;
            }

            return result;
        }

        #region Copy
        public static void CopyTo(this RegistryKey sourceKey, RegistryKey destinationKey)
        {
            Console.WriteLine("Copy values:source {0} target {1}", sourceKey, destinationKey);
            foreach (var name in sourceKey.GetValueNames())
            {
                if (!NeedToOverwrite(sourceKey, name))
                {
                    Console.WriteLine("Ignore src key: " + sourceKey + ": " + name);
                    continue;
                }
                destinationKey.SetValue(name, sourceKey.GetValue(name), sourceKey.GetValueKind(name));
                Console.WriteLine("Copy value: " + name);
            }
            foreach (var subkeyName in sourceKey.GetSubKeyNames())
            {
                using (var sourceSubkey = sourceKey.OpenSubKey(subkeyName))
                using (var destSubkey = destinationKey.CreateSubKey(subkeyName))
                {
                    sourceSubkey.CopyTo(destSubkey);
                }
            }
        }

        public static bool NeedToOverwrite(RegistryKey sourceKey, string name)
        {
            var rawNames = sourceKey.Name.Split('\\');
            var dstkeyName = sourceKey.Name.Contains(Wow6432Node) ? rawNames[0] + '\\' + rawNames[1] + '\\' + "Dorlebex" : string.Join("\\", rawNames.Select((rawName, i) => i == 2 ? "Dorlebex" : rawName));
            var result = excludedRegfile.RegValues
                                        .Where(pair => string.Equals(dstkeyName, pair.Key, StringComparison.CurrentCultureIgnoreCase))
                                        .Select(pair => pair.Value)
                                        .Any(reg => reg.ContainsKey(name));
            return !result;
        }
        #endregion

        public static void TryToResetSecurity(string key)
        {
            try
            {
                var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var ntAccount = sid.Translate(typeof(NTAccount)) as NTAccount;
                using (var regKey = GetRegFromStr(key))
                {
                    var acl = regKey.GetAccessControl();
                    var rule = new RegistryAccessRule(ntAccount.ToString(), RegistryRights.FullControl,
                        InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow);
                    acl.AddAccessRule(rule);
                    regKey.SetAccessControl(acl);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
