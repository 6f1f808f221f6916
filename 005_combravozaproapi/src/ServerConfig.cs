using System;
using com.bravoza.pro.api.impl;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// Configuration of an PRO server. The dnsName of a server must be specified as well as the username and password.
    /// In addition, the PRO environment must be set.
    /// </summary>
    public class ServerConfig
    {
        private String _username;
        private String _password;
        private String _environment;
        private String _endpoint;
        private String _dnsName;

        public ServerConfig(string username, string password, string environment, string endpoint)
        {
            this._username = username;
            this._password = password;
            this._environment = environment;
            this._endpoint = endpoint;
            this._dnsName = new Uri(endpoint).Host;
            // Validation runs after the Uri parse, so a null endpoint fails in the Uri constructor
            // first.
            NullAndEmptyValidator.validate(this);
        }

        public String username
        {
            get { return _username; }
        }

        public String password
        {
            get { return _password; }
        }

        public String environment
        {
            get { return _environment; }
        }

        public String endpoint {
            get { return _endpoint; }
        }

        public String dnsName
        {
            get { return _dnsName; }
            // Settable so the host can differ from the one in the endpoint.
            set { _dnsName = value; }
        }

        /// <summary>
        /// Convert a <see cref="ServerConfig"/> object to a string. Note: this string <b>does not include the password</b>.
        /// </summary>
        /// <returns>a <see cref="ServerConfig"/> object converted to a string, without the password</returns>
        public override string ToString()
        {
            // The password is left out so the string can be logged, as in the createConnection
            // error.
            return "ServerConfig{" +
                    "username='" + username + "'" +
                    ", environment='" + environment + "'" +
                    ", endpoint='" + endpoint + "'" +
                    ", dnsName='" + dnsName + "'" +
                    '}';
        }
    }
}
