/*
 * Sets or clears the current user's proxy from the command line by writing the ProxyEnable and
 * ProxyServer values under HKCU Internet Settings. It then tells WinINet through InternetSetOption
 * that settings changed and should be reloaded. ProxyEnable is read back through the Regedit
 * singleton and printed before and after that notification. IESettings2 offers another route that
 * hands an INTERNET_PROXY_INFO block straight to WinINet; Main does not call it.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ProxyConsole
{
    class Program
    {
        static void Main(string[] args)
        {
           
            foreach (var arg in args)
            {
                Console.Write(arg + "  ");
            }
            Console.WriteLine();
            // With no arguments, nothing is written.
            if (args.Length == 0)
            {
                return;
            }
            if (args[0] == "clear")
            {
                IESetting.ResetIEProxy();
                Console.WriteLine("reset:");
            }
            else
            {
                IESetting.SetIEProxy(args[0]);
                Console.WriteLine("setproxy:"+args[0]);

             }

        }
    }

    public static class IESetting
    {
        
        const int INTERNET_OPTION_REFRESH = 37;
        const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        [DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
        /// <summary>
        /// Both calls pass a null handle, so they act on WinINet's global settings. First they
        /// announce the change, then they ask for a reload, so the registry values just written
        /// take effect.
        /// </summary>
        static void Refresh()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }

        public static void SetIEProxy(string proxy)
        {
            RegistryKey registry = Microsoft.Win32.Registry.CurrentUser;
            string subkey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            RegistryKey key = registry.OpenSubKey(subkey, true);
            // ProxyEnable 1 turns the proxy on, and ProxyServer keeps the argument exactly as
            // given.
            key.SetValue("ProxyEnable", 1);
            key.SetValue("ProxyServer", proxy);
            key.Close();
            // Both prints read the registry, one before Refresh and one after, so they show the
            // stored value rather than what WinINet is using.
            Console.WriteLine(Regedit.Instance().GetRegistData(subkey, "ProxyEnable"));
            Refresh();
            Console.WriteLine(Regedit.Instance().GetRegistData(subkey, "ProxyEnable"));
        }

        public static void ResetIEProxy()
        {
            RegistryKey registry = Microsoft.Win32.Registry.CurrentUser;
            string subkey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            RegistryKey key = registry.OpenSubKey(subkey, true);
            // Empties the server string and sets ProxyEnable to 0, which turns the proxy off.
            key.SetValue("ProxyServer", "");
            key.SetValue("ProxyEnable", 0);
            key.Close();
            Console.WriteLine(Regedit.Instance().GetRegistData(subkey, "ProxyEnable"));
            registry.Close();
            Refresh();
            Console.WriteLine(Regedit.Instance().GetRegistData(subkey, "ProxyEnable"));
        }
    }

    public static class IESettings2
    {
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public static void SetIEProxy(string proxy)
        {
            RefreshIESettings(proxy, "", "");
        }
        public static void ResetIEProxy()
        {
            RefreshIESettings("", "", "");
        }
        /// <summary>
        /// Copies the strings into unmanaged ANSI buffers and packs the proxy settings into a
        /// CoTaskMem block. It then sends the proxy, username and password options in turn and
        /// frees each buffer afterwards.
        /// </summary>
        private static void RefreshIESettings(string strProxy, string proxyUsername, string proxyPassword)
        {
            // enable or disable proxy via wininet.dll
            IntPtr usernamePtr = Marshal.StringToHGlobalAnsi(proxyUsername);
            IntPtr passwordPtr = Marshal.StringToHGlobalAnsi(proxyPassword);
            INTERNET_PROXY_INFO proxyInfo;
            // An empty proxy string selects direct access (1), and anything else selects a named
            // proxy (3).
            proxyInfo.dwAccessType = strProxy == "" ? 1 /*INTERNET_OPEN_TYPE_DIRECT*/ : 3 /*INTERNET_OPEN_TYPE_PROXY*/;
            proxyInfo.proxy = Marshal.StringToHGlobalAnsi(strProxy);
            // Sets the bypass list to "local".
            proxyInfo.proxyBypass = Marshal.StringToHGlobalAnsi("local");
            IntPtr proxyOption = Marshal.AllocCoTaskMem(Marshal.SizeOf(proxyInfo));
            Marshal.StructureToPtr(proxyInfo, proxyOption, true);
            InternetSetOption(IntPtr.Zero, 38/*INTERNET_OPTION_PROXY*/, proxyOption, Marshal.SizeOf(proxyInfo));
            InternetSetOption(IntPtr.Zero, 43 /*INTERNET_OPTION_PROXY_USERNAME*/, usernamePtr, proxyUsername.Length);
            InternetSetOption(IntPtr.Zero, 44 /*INTERNET_OPTION_PROXY_PASSWORD*/, passwordPtr, proxyPassword.Length + 1);
            // Each buffer is released with the allocator that made it: FreeHGlobal for the string
            // copies and FreeCoTaskMem for the struct block.
            Marshal.FreeHGlobal(usernamePtr);
            Marshal.FreeHGlobal(passwordPtr);
            Marshal.FreeHGlobal(proxyInfo.proxy);
            Marshal.FreeHGlobal(proxyInfo.proxyBypass);
            Marshal.FreeCoTaskMem(proxyOption);
        }

    }
    class Regedit
    {
        private Regedit()
        {
        }
        /// <summary>
        /// Created on the first Instance call and reused after that.
        /// </summary>
        static Regedit instance = null;
        public static Regedit Instance()
        {
            if (instance == null)
                instance = new Regedit();
            return instance;
        }

        /// <summary>
        /// Opens the HKCU subkey and converts the stored value to text, so a DWORD 1 comes back as
        /// "1".
        /// </summary>
        public string GetRegistData(string sub, string name)
        {
            string registData;
            RegistryKey registry = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey key = registry.OpenSubKey(sub,true);
            registData = key.GetValue(name).ToString();
            key.Close();
            return registData;
        }

        public void SetRegistData(string sub, string name, string tovalue)
        {
            RegistryKey registry = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey key = registry.OpenSubKey(sub,true);
            // Passing a string stores the value as text.
            key.SetValue(name, tovalue);
            key.Close();
        }
    }
    /// <summary>
    /// The field order sets the layout that StructureToPtr copies into unmanaged memory.
    /// </summary>
    public struct INTERNET_PROXY_INFO
    {
        public int dwAccessType; //Proxy options
        public IntPtr proxy;
        public IntPtr proxyBypass;
    }

}
