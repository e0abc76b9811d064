/*
 * Tests whether the update service URL answers an HTTP GET. The URL comes from the debug attribute
 * when the command line contains -debug. When proxyConfig is present, the request goes through the
 * configured proxy. Any failure inside the request returns false instead of throwing.
 */
namespace SetupBusiness.Core {
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;

    public static class HttpHelper {
        public static bool CheckConnectivity(XElement modulesConfig) {
            if (modulesConfig == null) {
                throw new ArgumentNullException("modulesConfig");
            }

            bool connectExpected = true;

            Uri uri;
            // Building the Uri happens outside the try block. A missing attribute or a malformed
            // URL therefore throws to the caller instead of returning false.
            if (Environment.GetCommandLineArgs().Contains("-debug")) {
                uri = new Uri(modulesConfig.Attribute("deploymentCenterService_Debug").Value);
            }
            else {
                uri = new Uri(modulesConfig.Attribute("deploymentCenterService").Value);
            }

            try {
                var webrequest = (HttpWebRequest)WebRequest.Create(uri);
                webrequest.Credentials = CredentialCache.DefaultCredentials;
                webrequest.Method = "GET";

                if (modulesConfig.Attribute("proxyConfig") != null) {
                    var proxy = new WebProxy(modulesConfig.Attribute("proxyConfig_Server").Value, Convert.ToInt32(modulesConfig.Attribute("proxyConfig_Port").Value, CultureInfo.InvariantCulture));
                    if (modulesConfig.Attribute("proxyConfig_User") != null) {
                        proxy.Credentials = new NetworkCredential(
                            modulesConfig.Attribute("proxyConfig_User").Value,
                            modulesConfig.Attribute("proxyConfig_Password").Value,
                            modulesConfig.Attribute("proxyConfig_Domain").Value);
                    }
                    else {
                        proxy.UseDefaultCredentials = true;
                    }

                    // Also replaces the process-wide default proxy, so later requests in the
                    // process use it too.
                    WebRequest.DefaultWebProxy = proxy;
                    // Mono takes a request's proxy when the request is created, so this one is given it too.
                    webrequest.Proxy = proxy;
                }

                ServicePointManager.Expect100Continue = false;

                // Only the absence of an exception matters. The response is disposed unread, and
                // any error status or network failure lands in the catch.
                using ((HttpWebResponse)webrequest.GetResponse()) {
                }
            }
            catch (Exception) {
                connectExpected = false;
            }

            return connectExpected;
        }
    }
}
