/*
 * Vendor proposal states with fixed values; Pending is 0, the default.
 */
namespace FacilityManager.Utils
{
	public enum VendorProposalStatusEnum
	{
		Pending = 0,
		Submitted = 1,
		AwaitingApproval = 2,
		Accepted = 3,
		Rejected = 4
	}
}
