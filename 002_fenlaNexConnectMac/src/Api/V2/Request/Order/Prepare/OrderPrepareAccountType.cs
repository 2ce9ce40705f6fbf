/*
 * Account types for order preparation, each with an explicit numeric value.
 */
namespace fenlaNex.Core.Api.V2.Request.Order.Prepare
{
    public enum OrderPrepareAccountType
    {
        Statutory = 0,
        Private = 1,
        SelfPayer = 2
    }
}
