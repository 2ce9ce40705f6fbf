/*
 * ImportDataHandler requests insurance data only when this is Always.
 */
namespace fenlaNex.Connect.App.InsuranceData
{
    public enum ExtendInsuranceDataMode
    {
        Never = 0,
        Always = 1
    }
}
