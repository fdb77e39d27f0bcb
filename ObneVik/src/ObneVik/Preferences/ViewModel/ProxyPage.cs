/*
 * Edits proxy and activation-server connection settings and validates them through IDataErrorInfo.
 * InitValues reads the stored values into both the bound properties and their "Old" copies;
 * IsAnyOptionChanged compares the two sets, and Apply writes the current values back, then
 * reloads. The indexer validates one property per call and records the result in validProperties,
 * and ValidateProperties folds those flags into AllPropertiesValid, which Apply checks before
 * saving. Two modes share one flag: activation through a DTNet server, or the global server with
 * an optional proxy and optional authentication.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using JalraLia.NET.Common.Localization;
using JalraLia.NET.Common.View.SecondaryWindows.DTMessageBox;
using DotNetCommon;
using DotNetCommon.Utils;
using ObneVik.Preferences.ViewModel.Base;

namespace ObneVik.Preferences.ViewModel
{
  

    internal sealed class ProxyPage : PreferencesBasePage, IDataErrorInfo
    {
        #region Fields
        /// <summary>
        /// Each setting has an "Old" twin holding the value last loaded or saved; only
        /// IsAnyOptionChanged reads them.
        /// </summary>
        private bool _useProxyServer;
        private bool _useProxyServerOld;

        private string _host;
        private string _hostOld;
        private string _portString;
        private string _portStringOld;

        private bool _authentication;
        private bool _authenticationOld;
        private string _userName;
        private string _userNameOld;
        private string _password;
        private string _passwordOld;

        private bool _useDTNetServer;
        private bool _useDTNetServerOld;

        private string _dtnetServer;
        private string _dtnetServerOld;
        private string _dtNetServerPortString;
        private string _dtNetServerPortStringOld;
        #endregion Fields


        #region Readonly properties

        public string PortString
        {
            set
            {
                if (value == _portString)
                {
                    return;
                }
                _portString = value;

                OnPropertyChanged("PortString");
            }
            get { return _portString; }
        }

        public string Host
        {
            set
            {
                if (value == _host)
                {
                    return;
                }
                _host = value;
                OnPropertyChanged("Host");
            }
            get { return _host; }
        }
        public string UserName
        {
            set
            {
                if (value == _userName)
                {
                    return;
                }
                _userName = value;
                OnPropertyChanged("UserName");
            }
            get { return _userName; }
        }
        public string Password
        {
            set
            {
                if (value == _password)
                {
                    return;
                }
                _password = value;
                OnPropertyChanged("Password");
            }
            get { return _password; }
        }
        public string DTNetServer
        {
            set
            {
                if (value == _dtnetServer)
                {
                    return;
                }
                _dtnetServer = value;
                OnPropertyChanged("DTNetServer");
            }
            get { return _dtnetServer; }
        }
        public string DTNetServerPortString
        {
            set
            {
                if (value == _dtNetServerPortString)
                {
                    return;
                }
                _dtNetServerPortString = value;
                OnPropertyChanged("DTNetServerPortString");
            }
            get { return _dtNetServerPortString; }
        }

        /// <summary>
        /// Both flags are needed, so turning off the proxy also disables the user fields even with
        /// authentication on.
        /// </summary>
        public bool CanEditUserName
        {
            get
            {
                return _authentication && _useProxyServer;
            }
        }

        public bool Authentication
        {
            get { return _authentication; }
            set
            {
                if (value == _authentication)
                {
                    return;
                }
                _authentication = value;
                OnPropertyChanged("Authentication");
                // UserName is re-notified so the binding re-queries the indexer, whose result now
                // depends on Authentication.
                OnPropertyChanged("CanEditUserName");
                OnPropertyChanged("UserName");
                ValidateProperties();

            }

        }
        public bool UseProxyServer
        {
            get { return _useProxyServer; }
            set
            {
                if (value == _useProxyServer)
                {
                    return;
                }
                _useProxyServer = value;
                // Re-notifying the dependent fields makes the bindings re-run validation for them,
                // since their rules depend on this flag.
                OnPropertyChanged("UseProxyServer");
                OnPropertyChanged("Host");
                OnPropertyChanged("PortString");
                OnPropertyChanged("Authentication");
                OnPropertyChanged("CanEditUserName");
                OnPropertyChanged("UserName");
                ValidateProperties();

            }
        }

        /// <summary>
        /// UseGlobalServerIsChecked and UseDTNetIsChecked are two inverse views of _useDTNetServer:
        /// setting this one to true stores false, and both raise the full set of notifications.
        /// </summary>
        public bool UseGlobalServerIsChecked
        {
            get { return !_useDTNetServer; }
            set
            {
                if (value == !_useDTNetServer)
                {
                    return;
                }
                _useDTNetServer = !value;
                OnPropertyChanged("UseGlobalServerIsChecked");
                OnPropertyChanged("UseDTNetIsChecked");
                OnPropertyChanged("UseProxyServer");
                OnPropertyChanged("Host");
                OnPropertyChanged("PortString");
                OnPropertyChanged("Authentication");
                OnPropertyChanged("CanEditUserName");
                OnPropertyChanged("UserName");
                OnPropertyChanged("DTNetServer");
                OnPropertyChanged("DTNetServerPortString");               
                ValidateProperties();

            }
        }
        public bool UseDTNetIsChecked
        {
            get { return _useDTNetServer; }
            set
            {
                if (value == _useDTNetServer)
                {
                    return;
                }
                _useDTNetServer = value;
                OnPropertyChanged("UseDTNetIsChecked");
                OnPropertyChanged("UseProxyServer");
                OnPropertyChanged("Host");
                OnPropertyChanged("PortString");
                OnPropertyChanged("Authentication");
                OnPropertyChanged("CanEditUserName");
                OnPropertyChanged("UserName");
                OnPropertyChanged("UseGlobalServerIsChecked");
                OnPropertyChanged("DTNetServer");
                OnPropertyChanged("DTNetServerPortString");
                ValidateProperties();

            }
        }

        public string ActivateViaDTNetServer
        {
            get { return string.Format(DTLocalization.GetString(6013), "DAEMON Tools Net"); }
        }
        
        public string ActivateViaGlobalServer
        {
            get { return string.Format(DTLocalization.GetString(6013), "activation-server.example"); }
        }

        #endregion

        #region Interface Implemantations
        //IDataErrorInfo
        public string this[string propertyName]
        {
            // A proxy field is validated only in global-server mode with the proxy on, the
            // credentials only with authentication too; otherwise the field has no error. Property
            // names not matched here give null.
            get
            {
                String error = null;
                if (propertyName == "Host")
                {
                    error = UseGlobalServerIsChecked && UseProxyServer ? Validators.ValidateProxyHost(Host) : null;
                }
                if (propertyName == "PortString")
                {
                    error = UseGlobalServerIsChecked && UseProxyServer ? Validators.ValidateProxyPort(PortString) : null;
                }
                if (propertyName == "UserName")
                {
                    error = UseGlobalServerIsChecked && UseProxyServer && Authentication ? Validators.ValidateProxyUserName(UserName) : null;
                }
                if (propertyName == "Password")
                {
                    error = UseGlobalServerIsChecked && UseProxyServer && Authentication ? Validators.ValidateProxyPassword(Password) : null;
                }
                if (propertyName == "DTNetServer")
                {
                    error = UseDTNetIsChecked ? Validators.ValidateIP(DTNetServer) : null;
                }
                if (propertyName == "DTNetServerPortString")
                {
                    error = UseDTNetIsChecked ? Validators.ValidateProxyPort(DTNetServerPortString) : null;
                }
               
                // Assigning by key also adds a new entry for a name not preset in the constructor;
                // ValidateProperties reads only the six preset keys.
                if (error == null)
                {
                    validProperties[propertyName] = true;
                }
                else
                {
                    validProperties[propertyName] = false;
                }
                // Validation runs when a binding queries a field, so AllPropertiesValid is
                // recomputed as a side effect of that query.
                ValidateProperties();
                return error;
            }
        }
        public string Error
        {
            get { return null; }
        }
        #endregion
        #region Construtor
        public ProxyPage(string icon, Localizable name) 
            : base(icon, name)
        {
            // The dictionary must exist before InitValues, because its setters call
            // ValidateProperties, which reads these keys. All start valid, so the page is valid
            // until the bindings report errors.
            validProperties = new Dictionary<string, bool>();
            validProperties.Add("Host", true);
            validProperties.Add("PortString", true);
            validProperties.Add("UserName", true);
            validProperties.Add("Password", true);
            validProperties.Add("DTNetServer", true);
            validProperties.Add("DTNetServerPortString", true);

            InitValues();
        }

        #endregion

        protected override void InitValues()
        {
            // Each line assigns the "Old" field first and then the property, so both hold the
            // stored value. Activation type and server live in the GLOBAL scope, the proxy values
            // in CONFIG_CONNECTION.
            UseDTNetIsChecked = _useDTNetServerOld = Convert.ToBoolean(BaseApp.settings.GetIntGlobal(Settings.ActivationTypeKey, Settings.GLOBAL, 0));
            DTNetServer = _dtnetServerOld = BaseApp.settings.GetStringGlobal(Settings.ServerAddressKey, Settings.GLOBAL);
            DTNetServerPortString = _dtNetServerPortStringOld = BaseApp.settings.GetIntGlobal(Settings.ServerPortKey, Settings.GLOBAL, 33713).ToString(CultureInfo.InvariantCulture);

            UseProxyServer = _useProxyServerOld = Convert.ToBoolean(BaseApp.settings.GetInt(Settings.UseProxyKey, Settings.CONFIG_CONNECTION, (int)Settings.ProxyUsageType.NOT_USE));
            Host = _hostOld = BaseApp.settings.GetString(Settings.ProxyHostKey, Settings.CONFIG_CONNECTION, ConnectionManager.defaultProxyHost);
            int portInt = BaseApp.settings.GetInt(Settings.ProxyPortKey, Settings.CONFIG_CONNECTION, ConnectionManager.defaultProxyPort);
            PortString = _portStringOld = portInt.ToString(CultureInfo.InvariantCulture);
            Authentication = _authenticationOld = Convert.ToBoolean(BaseApp.settings.GetInt(Settings.UseAuthTypeKey, Settings.CONFIG_CONNECTION, (int)Settings.AuthenticationType.NO_AUTH));
            UserName = _userNameOld = BaseApp.settings.GetString(Settings.ProxyUserKey, Settings.CONFIG_CONNECTION, ConnectionManager.defaultProxyUser);
            // The password is stored encrypted; reading and writing derive the key from
            // Settings.CRYPT_KEY in the same way, so the values round-trip.
            Password = _passwordOld = BaseApp.settings.GetDecryptedString(Settings.ProxyEncryptedPasswordKey, Settings.CONFIG_CONNECTION, ConnectionManager.defaultProxyPassword, Encoding.Unicode.GetString(Settings.CRYPT_KEY));

        }

      

        protected override bool IsAnyOptionChanged()
        {
            // In DTNet mode the proxy fields are ignored; only the mode switch and server address
            // and port count as changes.
            if (UseDTNetIsChecked != _useDTNetServerOld){return true;}
            if (UseDTNetIsChecked && DTNetServer != _dtnetServerOld){return true;}
            if (UseDTNetIsChecked && DTNetServerPortString != _dtNetServerPortStringOld){return true;}

            if (!UseDTNetIsChecked && UseProxyServer != _useProxyServerOld){ return true;}
            if (!UseDTNetIsChecked && UseProxyServer && Host != _hostOld){ return true;}
            if (!UseDTNetIsChecked && UseProxyServer && PortString != _portStringOld){ return true;}
            // Authentication and its credentials are compared whenever DTNet mode is off, even
            // with the proxy off.
            if (!UseDTNetIsChecked && Authentication != _authenticationOld){ return true;}
            if (!UseDTNetIsChecked && Authentication && UserName != _userNameOld){ return true;}
            if (!UseDTNetIsChecked && Authentication && Password != _passwordOld){ return true;}
            return false;
        }

        public override void Apply()
        {
            Apply(true);
        }
        public override void Apply(bool throwErrorMessages)
        {
            int dtnetPort = 0;
            // Relies on AllPropertiesValid as last computed by the bindings' validation; nothing
            // is re-validated here.
            if (!AllPropertiesValid)
            {
                if (throwErrorMessages)
                {
                    DTMessageBox.Show(DTLocalization.GetString(8510), 
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return;
            }

            int port;

            // A proxy port that does not parse, such as "abc" or a number beyond Int32, falls back
            // to ConnectionManager.defaultProxyPort; no range is checked here.
            try
            {
                port = Convert.ToInt32(PortString);
            }
            catch (Exception)
            {
                port = ConnectionManager.defaultProxyPort;
            }

            // A null port string converts to 0 and is rejected by the range check; text that fails
            // to parse instead falls back to ConnectionManager.defaultPort. Example: "70000"
            // parses but is out of range, so Apply returns before saving anything.
            try
            {
                dtnetPort = Convert.ToInt32(DTNetServerPortString);
                // A port outside 1..65535 is rejected; the message box shows only when messages
                // are enabled.
                if (dtnetPort <= 0 || dtnetPort > 65535)
                {
                    if (throwErrorMessages)
                        DTMessageBox.Show(DTLocalization.GetString(4590),
                                          MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            catch (Exception)
            {
                dtnetPort = ConnectionManager.defaultPort;
            }

            // The activation settings and the proxy settings are all written whatever the selected
            // mode.
            BaseApp.GetInstance().logger.Info("Save ActivationType ");
            BaseApp.settings.SetIntGlobal(Settings.ActivationTypeKey,Settings.GLOBAL, Convert.ToInt32(UseDTNetIsChecked));

            BaseApp.GetInstance().logger.Info("Save UseProxyServer " + Convert.ToInt32(UseProxyServer));
            BaseApp.settings.SetInt(Settings.UseProxyKey, Settings.CONFIG_CONNECTION, 0);
            BaseApp.GetInstance().logger.Info("Save server port" + dtnetPort + ";");
            BaseApp.settings.SetIntGlobal(Settings.ServerPortKey, Settings.GLOBAL, dtnetPort);
            BaseApp.GetInstance().logger.Info("Save server address = " + DTNetServer);
            BaseApp.settings.SetStringGlobal(Settings.ServerAddressKey, Settings.GLOBAL, DTNetServer);
            //save
            BaseApp.GetInstance().logger.Info("Save UseProxyServer " + Convert.ToInt32(UseProxyServer));
            BaseApp.settings.SetInt(Settings.UseProxyKey, Settings.CONFIG_CONNECTION, Convert.ToInt32(UseProxyServer));
            BaseApp.GetInstance().logger.Info("Save UseAuthentication " + Convert.ToInt32(Authentication));
            BaseApp.settings.SetInt(Settings.UseAuthTypeKey, Settings.CONFIG_CONNECTION, Convert.ToInt32(Authentication));
            BaseApp.GetInstance().logger.Info("Save proxy port " + port + ";");
            BaseApp.settings.SetInt(Settings.ProxyPortKey, Settings.CONFIG_CONNECTION, port);
            BaseApp.GetInstance().logger.Info("Save proxy host = " + Host);
            BaseApp.settings.SetString(Settings.ProxyHostKey, Settings.CONFIG_CONNECTION, Host);
            BaseApp.GetInstance().logger.Info("Save proxy user = " + UserName);
            BaseApp.settings.SetString(Settings.ProxyUserKey, Settings.CONFIG_CONNECTION, UserName);
            BaseApp.GetInstance().logger.Info("Save proxy password ***");
            // Only a fixed mask is logged for the password, while the user name and host are
            // logged as entered.
            BaseApp.settings.SetEncryptedString(Settings.ProxyEncryptedPasswordKey, Settings.CONFIG_CONNECTION, Password, Encoding.Unicode.GetString(Settings.CRYPT_KEY));

            // Reloading sets every "Old" field to what was just saved, so IsAnyOptionChanged
            // returns false until the next edit.
            InitValues();
        }

        #region Block propery about valid all page.
        private bool allPropertiesValid = true;
        public bool AllPropertiesValid
        {
            get 
            {
                return allPropertiesValid;
            }
            set
            {
                if (allPropertiesValid == value)
                    return;
                allPropertiesValid = value;

                OnPropertyChanged("AllPropertiesValid");
            }
        }

        /// <summary>
        /// Maps each validated property name to its latest result from the indexer.
        /// </summary>
        private Dictionary<string, bool> validProperties;
        private void ValidateProperties()
        {

            // In DTNet mode only the server address and port flags count, even if stale proxy
            // errors remain.
            if (UseDTNetIsChecked)
            {
                AllPropertiesValid = validProperties["DTNetServer"]
                                       && validProperties["DTNetServerPortString"];
                return;
            }
            // With the proxy off the global-server mode has nothing to check, so the page is
            // valid.
            if (!UseProxyServer)
            {
                AllPropertiesValid = true;
                return;
            }

            bool authenticationProperitesOk = true;

            bool connectionProperitesOk = validProperties["Host"]
                                            && validProperties["PortString"];

            // Credentials count only with authentication on; e.g. an invalid Password with
            // Authentication off leaves the page valid.
            if (Authentication)
            {
                authenticationProperitesOk = validProperties["UserName"]
                                                && validProperties["Password"];
            }

            AllPropertiesValid = connectionProperitesOk && authenticationProperitesOk;
        }
        #endregion
    }
}
