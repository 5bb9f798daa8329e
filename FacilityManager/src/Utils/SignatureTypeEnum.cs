/*
 * Signer roles with fixed values from 0 to 3.
 */
namespace FacilityManager.Utils
{
	public enum SignatureTypeEnum
	{
		Tenant = 0,
		Owner =1,
		Technician=2,
		Other =3
	}
}
