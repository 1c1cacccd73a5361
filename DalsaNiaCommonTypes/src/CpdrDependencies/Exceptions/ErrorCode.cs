/*
 * Codes that a failing JSON service puts in its Error field.
 */
namespace DalsaNia.CommonTypes.CpdrDependencies.Exceptions
{
	public enum ErrorCode
	{
		NotAuthorized = 401,
		PurchaseReceiptIsInvalid = 1001,
	}
}
