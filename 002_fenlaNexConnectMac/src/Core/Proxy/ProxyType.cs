namespace fenlaNex.Connect.Core.Proxy
{
    public enum ProxyType
    {
        NoProxy = 0,
        SystemProxy = 1,
        CustomProxy = 2
    }
}
