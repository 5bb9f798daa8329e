/*
 * The record types a contact can belong to: property, lease or vendor.
 */
namespace FacilityManager.Utils
{
	public enum ContactTypeEnum
	{
		Property,
		Lease,
		Vendor
	}
}
