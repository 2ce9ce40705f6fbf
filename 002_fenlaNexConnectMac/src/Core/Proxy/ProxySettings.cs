namespace fenlaNex.Connect.Core.Proxy
{
    public class ProxySettings
    {
        public ProxySettings(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; }

        public int Port { get; }

        public bool NeedAuthentication { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool BypassLocal { get; set; }
    }
}
