/*
 * Two modes for deciding the account type, each with an explicit value.
 */
namespace fenlaNex.Connect.App
{
    public enum AccountTypeHandlingMode
    {
        FromInsuranceData = 0,
        Fixed = 1
    }
}
