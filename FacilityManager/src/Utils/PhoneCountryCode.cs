/*
 * Phone country codes, named by two-letter country codes; Unknown is 0.
 */
namespace FacilityManager.Utils
{
	public enum PhoneCountryCode
	{
		Unknown = 00,
		US = 01,
		NL = 31,
		FR = 33,
		ES = 34,
		DE = 49,
		BR = 55,
		AU = 61,
		NZ = 64,
		CN = 86,
		PT = 351,
		HK = 852,
		AE = 971,
		QA = 974
	}
}
