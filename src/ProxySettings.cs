/*
 * Holds proxy settings, loads them from a configuration service when constructed, and builds a
 * WebProxy from them. Loading clears every field and then reads each value from the "proxy"
 * section; SaveProxySettings copies new values into the fields and writes them back. The password
 * is held as plain text in memory and stored as Base64 TripleDES ciphertext. Encrypt runs on save
 * and Decrypt on load with the same MD5-derived key, so each must stay the exact inverse of the
 * other.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using AGATHA_Library;

namespace NetAffxLibraryHandler
{
    public class ProxySettings : IProxySettings
    {       
        //supported properties      
        public string proxyAddr { get; set; }
        public string proxyPort { get; set; }
        public bool proxyEnabled { get; set; }
        public string proxyUser { get; set; }
        /// <summary>
        /// Holds the decrypted password; only the stored copy is ciphertext.
        /// </summary>
        public string proxyPassword { get; set; }

        public ProxySettings(IConfigurationService configService)
        {
            string message= string.Empty;          
     
            // The out message is set to null and discarded here.
            GetStoredProxyInfo(configService, out message);
        }

        /// <summary>
        /// Builds the proxy from the stored settings.
        /// </summary>
        /// <returns>IWebProxy requested</returns>
        public IWebProxy GetProxy()
        {               
            // Returns null when there is no address or the proxy is disabled.
            if (string.IsNullOrEmpty(proxyAddr))
                return null;

            if (proxyEnabled == false)
                return null;                        
            
            // A port is appended after a colon when present, so "proxy.local" and "8080" give
            // "proxy.local:8080"; with no port, the null concatenates to nothing. The false
            // argument leaves local bypass off, so local addresses also go through the proxy.
            WebProxy proxy = new WebProxy(proxyAddr + (string.IsNullOrEmpty(proxyPort) ? null : ":" + proxyPort), false); 
            // Credentials are attached only when both user and password are non-empty; otherwise
            // the proxy is used without credentials.
            proxy.Credentials = string.IsNullOrEmpty(proxyUser) ||
                string.IsNullOrEmpty(proxyPassword) ?
                null :
                new NetworkCredential(proxyUser, proxyPassword);

            return proxy;
        }

        public void GetStoredProxyInfo(IConfigurationService configService, out string msg)
        {
            msg = null;

            // The reset matters most for proxyEnabled, which is reassigned only when a stored
            // value exists. The string fields are overwritten by whatever the service returns.
            this.proxyEnabled = false;
            this.proxyAddr = string.Empty;
            this.proxyPort = string.Empty;
            this.proxyUser = string.Empty;
            this.proxyPassword = string.Empty;

            string uEnable = configService.GetGlobalSetting("proxy.enabled", "proxy");
            // The comparison ignores case because Save stores bool.ToString(), which gives "True".
            // Any other stored text, such as "yes", leaves the proxy disabled.
            if (!string.IsNullOrEmpty(uEnable))
                this.proxyEnabled = uEnable.Equals("true", StringComparison.OrdinalIgnoreCase);                            
                                                            
            this.proxyAddr = configService.GetGlobalSetting("proxy.address", "proxy");            
            // Decrypt passes null or empty input through unchanged, so an unset password does not
            // reach Base64 decoding.
            this.proxyPassword = Decrypt(configService.GetGlobalSetting("proxy.pwd", "proxy"), true);                            
            this.proxyUser = configService.GetGlobalSetting("proxy.user", "proxy");                            
            this.proxyPort = configService.GetGlobalSetting("proxy.port", "proxy"); 
        }

        public bool SaveProxySettings(IConfigurationService configService, string port, string addr, string user, string password, bool enabled)
        {
            proxyPort = port;
            proxyAddr = addr;
            proxyUser = user;
            proxyPassword = password;
            proxyEnabled = enabled;

            configService.SetGlobalSetting("proxy.enabled", this.proxyEnabled.ToString(), "proxy");
            configService.SetGlobalSetting("proxy.address", this.proxyAddr, "proxy");
            configService.SetGlobalSetting("proxy.port", this.proxyPort, "proxy");
            // An empty password is stored as an empty string, which matches Decrypt's early return
            // for empty input.
            configService.SetGlobalSetting("proxy.pwd", string.IsNullOrEmpty(proxyPassword) ? "" : Encrypt(this.proxyPassword, true), "proxy");
            configService.SetGlobalSetting("proxy.user", this.proxyUser, "proxy");                         

            // Every path reaches this return, so the method always reports true.
            return true;
        }

        private static string Encrypt(string toEncrypt, bool useHashing)
        {       

            byte[] keyArray;
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

            //If hashing use get hashcode regards to your key
            string sKey = "<PROXY_ENCRYPTION_KEY>";


            // With hashing, the key is the 16-byte MD5 digest of the key string, a length
            // TripleDES accepts. Without hashing, the raw UTF-8 bytes would themselves have to be
            // a valid TripleDES key length. Both callers pass true.
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(sKey));
                hashmd5.Clear();
            }
            else
                keyArray = System.Text.Encoding.UTF8.GetBytes(sKey); //if hashing was not implemented get the byte code of the key

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            // ECB with PKCS7 needs no IV, so the key alone reverses the transform. Output is the
            // input rounded up to the next multiple of 8 bytes: 5 bytes become 8, and 8 become 16.
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            
            ICryptoTransform cTransform = tdes.CreateEncryptor();
            
            //transform the specified region of bye array to resultArray
            byte[] resultArray =cTransform.TransformFinalBlock(toEncryptArray, 0,toEncryptArray.Length);
            
            //Release resources held by TripleDes Encryptor
            tdes.Clear();
            
            //Return the encrypted data into unreadable string format
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        private static string Decrypt(string password, bool useHashing)
        {       

            if (string.IsNullOrEmpty(password))
                return password;

            byte[] keyArray;
            // Stored values that are not valid Base64 throw FormatException here.
            byte[] toDecryptArray = Convert.FromBase64String(password);

            string sKey = "<PROXY_ENCRYPTION_KEY>";
            
            if (useHashing)
            {
                //if hashing was used get the hash code with regards to your key
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(sKey));
                hashmd5.Clear();
            }
            else  
                keyArray = System.Text.Encoding.UTF8.GetBytes(sKey); //if hashing was not implemented get the byte code of the key

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            
            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // This step strips the PKCS7 padding, which restores the original byte count before
            // UTF-8 decoding.
            byte[] resultArray = cTransform.TransformFinalBlock( toDecryptArray, 0,toDecryptArray.Length);
            
            //Release resources held by TripleDes Encryptor                
            tdes.Clear();
            
            //return the Clear decrypted TEXT
            return System.Text.Encoding.UTF8.GetString(resultArray);
        }
    }

    /// <summary>
    /// The interface exposes the settings through getters only, so code that uses it changes them
    /// only through SaveProxySettings.
    /// </summary>
    interface IProxySettings
    {
        void GetStoredProxyInfo(IConfigurationService configService, out string msg);
        string proxyAddr { get; }
        bool proxyEnabled { get; }
        string proxyPassword { get; }
        string proxyPort { get; }
        string proxyUser { get; }
        bool SaveProxySettings(IConfigurationService configService, string port, string addr, string user, string password, bool enabled);
    }
}
