/*
 * Builds localized option lists for pickers, holds the access-identifier strings for pages and
 * features, and provides session helpers. The session helpers check a JWT's expiry, send the
 * signed-in employee's mobile status to a web service, open a mailto link, and parse and format
 * phone numbers. The status methods read FMSession.Employee.ID, so an employee must be in session
 * before they are called. Phone formatting first calls GetPhoneNumber and then
 * GetRegionFromCulture. That parse step may move trailing digits into an extension before the
 * number is formatted nationally or internationally.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;

using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.WebAPI;

using PhoneNumbers;
using TALRAREL.Mobile;
using System.Globalization;
using Locale = FacilityManager.LocalizationResources.Locale;

namespace FacilityManager.Utils
{
	/// <summary>
	/// Common utility functions.
	/// </summary>
	public static class Common
	{
		#region Emun Page Value Cache
		/// <summary>
		/// Gets a list of display names and their corresponnding TimePeriodOptionEnum values
		/// </summary>
		/// <returns>The time period options.</returns>
		public static List<TimePeriodOption> GetTimePeriodOptions()
		{
			// A fresh list is built on each call, in order of span from today out to 90 days. The
			// names are read from Locale at call time, so they follow the current UI language.
			List<TimePeriodOption> items = new List<TimePeriodOption>();
			items.Add(new TimePeriodOption { Name = Locale.time_today, Value = TimePeriodOptionEnum.Today });
			items.Add(new TimePeriodOption { Name = Locale.time_yesterday, Value = TimePeriodOptionEnum.Yesterday });
			items.Add(new TimePeriodOption { Name = Locale.time_3Days, Value = TimePeriodOptionEnum.Last3Days });
			items.Add(new TimePeriodOption { Name = Locale.time_5Days, Value = TimePeriodOptionEnum.Last5Days });
			items.Add(new TimePeriodOption { Name = Locale.time_7Days, Value = TimePeriodOptionEnum.Last7Days });
			items.Add(new TimePeriodOption { Name = Locale.time_14Days, Value = TimePeriodOptionEnum.Last14Days });
			items.Add(new TimePeriodOption { Name = Locale.time_30Days, Value = TimePeriodOptionEnum.Last30Days });
			items.Add(new TimePeriodOption { Name = Locale.time_60Days, Value = TimePeriodOptionEnum.Last60Days });
			items.Add(new TimePeriodOption { Name = Locale.time_90Days, Value = TimePeriodOptionEnum.Last90Days });
			return items;
		}

		/// <summary>
		/// Pairs a localized display Name with the TimePeriodOptionEnum value it stands for.
		/// </summary>
		public class TimePeriodOption
		{
			public string Name { get; set; }
			public TimePeriodOptionEnum Value { get; set; }
		}
		/// <summary>
		/// Gets a list of display names and their corresponnding ContactTypeEnum values
		/// </summary>
		/// <returns>The contact type options.</returns>
		public static List<ContactTypeOption> GetContactTypeOptions()
		{
			// A fresh list is built on each call, in the fixed order Property, Lease, Vendor, with
			// names read from Locale.
			List<ContactTypeOption> items = new List<ContactTypeOption>();
			items.Add(new ContactTypeOption { Name = Locale.prop, Value = ContactTypeEnum.Property });
			items.Add(new ContactTypeOption { Name = Locale.lease, Value = ContactTypeEnum.Lease });
			items.Add(new ContactTypeOption { Name = Locale.vendor, Value = ContactTypeEnum.Vendor });
			return items;
		}
		public class ContactTypeOption
		{
			public string Name { get; set; }
			public ContactTypeEnum Value { get; set; }
		}
		#endregion

		#region WebServices

		/// <summary>
		/// Page-level identifiers use an "app." prefix and the feature-level ones below use "FM_".
		/// Both are internal, so only this assembly can read them.
		/// </summary>
		internal const string WORKORDERS_PAGE_ACCESS_ID = "app.workorders";
		internal const string PM_PAGE_ACCESS_ID = "app.pm";
		internal const string INSPECTIONS_PAGE_ACCESS_ID = "app.comminspections";

		internal const string ASSIGN_TO_ME_ACCESS_ID = "FM_ASSIGNTOME";
		internal const string ASSIGN_WORK_ACCESS_ID = "FM_ASSIGNWORK";
		internal const string CREATE_WO_ON_FAILED_INSP_DETAIL_ACCESS_ID = "FM_CREATEWOONFAILEDINSPDETAIL";
		internal const string CREATE_WO_ON_FAILED_PM_DETAIL_ACCESS_ID = "FM_CREATEWOONFAILEDPMDETAIL";
		internal const string DISABLE_PUNCH_CLOCK_MODE = "FM_DISABLELABORPUNCHCLOCKMODE";
		internal const string EDIT_NOTES_ACCESS_ID = "FM_EDITNOTES";
		internal const string INSPECTIONS_ADD_NEW_ACCESS_ID = "FM_INSPECTIONADDNEW";
		internal const string INSPECTIONS_SIGNATURE_ACCESS_ID = "FM_INSPECTIONSIGNATURE";
		internal const string PICKUP_TEAM_WORK_ACCESS_ID = "FM_PICKUPTEAMWORK";
		internal const string PICKUP_UNASSIGNED_WORK_ACCESS_ID = "FM_PICKUPUNASSIGNEDWORK";
		internal const string SHOW_UNASSIGNED_WORK_ACCESS_ID = "FM_SHOWUNASSIGNEDWORK";
		internal const string VIEW_WO_ON_FAILED_INSP_DETAIL_ACCESS_ID = "FM_VIEWWOONFAILEDINSPDETAIL";
		internal const string VIEW_WO_ON_FAILED_PM_DETAIL_ACCESS_ID = "FM_VIEWWOONFAILEDPMDETAIL";
		internal const string WORKORDERS_ADD_EQUIPMENT_ACCESS_ID = "FM_WORKORDERSADDEQUIPMENT";
		internal const string WORKORDERS_ADD_LABOR_ACCESS_ID = "FM_WORKORDERSADDLABOR";
		internal const string WORKORDERS_ADD_MATERIAL_ACCESS_ID = "FM_WORKORDERSADDMATERIAL";
		internal const string WORKORDERS_ADD_NEW_ACCESS_ID = "FM_WORKORDERSADDNEW";
		internal const string WORKORDERS_ADD_VENDOR_ACCESS_ID = "FM_WORKORDERSADDVENDOR";
		internal const string WORKORDER_CHANGE_STATUS_OF_VC_WO_ACCESS_ID = "FM_CHANGESTATUSOFVENDORCAFEWO";
		internal const string WORKORDERS_EDIT_AFTER_APPROVAL_ACCESS_ID = "FM_WORKORDERSEDITAFTERAPPROVAL";
		internal const string WORKORDERS_EDIT_LABOR_ACCESS_ID = "FM_WORKORDERSEDITLABOR";
		internal const string WORKORDERS_EDIT_MATERIAL_ACCESS_ID = "FM_WORKORDERSEDITMATERIAL";
		internal const string WORKORDERS_MEMO_ACCESS_ID = "FM_WORKORDERMEMO";
		internal const string WORKORDERS_MEMO_ADDEDIT_ACCESS_ID = "FM_WORKORDERADDEDITMEMO";
		internal const string WORKORDERS_SAVE_ACCESS_ID = "FM_WORKORDERSSAVE";
		internal const string WORKORDERS_SIGNATURE_ACCESS_ID = "FM_WORKORDERSSIGNATURE";
		internal const string WORKORDERS_VIEW_CLOSED_ACCESS_ID = "FM_WORKORDERSVIEWCLOSED";
		#endregion

		/// <summary>
		/// Returns true if JWT token is valid.
		/// </summary>
		/// <returns><c>true</c>, if jwt is valid, <c>false</c> otherwise.</returns>
		/// <param name="token">Token.</param>
		/// <param name="minutesToBuffer">optional minutes to buffer the expiration date</param>
		public static bool IsJWTValid(string token, int minutesToBuffer = 0)
		{
			// Null, empty or whitespace tokens are reported invalid without parsing. Any other
			// string goes to JwtSecurityToken, which throws on a malformed token rather than
			// returning false. Only the expiry time is compared.
			if (string.IsNullOrWhiteSpace(token))
			{
				return false;
			}

			var jwt = new JwtSecurityToken(token);
			// The buffer shifts the expiry. With ValidTo at 12:00 UTC, a buffer of -5 makes the
			// token count as expired from 11:55, and +5 keeps it valid until 12:05.
			DateTime expireDateTime = jwt.ValidTo.AddMinutes(minutesToBuffer); // expiration times are in UTC
			DateTime utcDtNow = DateTime.UtcNow;

			return expireDateTime > utcDtNow;
		}

		/// calls a webservice that updates the mobile status of the current user
		/// to the given status
		public static async Task<bool> UpdateMobileStatus(MobileStatusEnum status)
		{
			try
			{
				// If no employee is in session, the null dereference lands in the catch and the
				// method returns false.
				MobileStatus mobileStatus = new MobileStatus()
				{
					PersonId = FMSession.Employee.ID,
					Status = status
				};
				MobileStatusUpdateService service = new MobileStatusUpdateService();
				var result = await service.SendWebRequestAsync(mobileStatus);
				// Any exception, whether from building the request or from the awaited send, turns
				// into false.
				return result.IsSuccess;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void UpdateMobileStatusAvailable()
		{
			try
			{
				MobileStatus mobileStatus = new MobileStatus()
				{
					PersonId = FMSession.Employee.ID,
					Status = MobileStatusEnum.Available
				};
				MobileStatusUpdateService service = new MobileStatusUpdateService();
				// The returned task is not awaited, so this method returns at once. The try covers
				// only building the request and starting the send.
				service.SendWebRequestAsync(mobileStatus);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Same as UpdateMobileStatus with the status fixed to Unavailable, awaited and reported as
		/// a bool.
		/// </summary>
		public static async Task<bool> UpdateMobileStatusUnavailable()
		{
			try
			{
				MobileStatus mobileStatus = new MobileStatus()
				{
					PersonId = FMSession.Employee.ID,
					Status = MobileStatusEnum.Unavailable
				};
				var service = new MobileStatusUpdateService();
				var result = await service.SendWebRequestAsync(mobileStatus);
				return result.IsSuccess;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static void MakeEmail(string emailAddress, string subject = "", string body = "")
		{
			// An empty address opens nothing. Subject and body are URL-encoded so that spaces, '&'
			// or '?' in them cannot break the mailto query; for example, the subject "A & B"
			// becomes "A+%26+B".
			if (emailAddress.Length > 0)
			{
				emailAddress = "mailto:" + emailAddress + "?subject=" + WebUtility.UrlEncode(subject) + "&body=" + WebUtility.UrlEncode(body);

				Device.OpenUri(new System.Uri(emailAddress));
			}
		}

		public static PhoneNumber GetPhoneNumber(string num)
		{
			// Blank input returns null, while a parse failure returns an empty PhoneNumber, so
			// callers can get two different "no number" results.
			if (string.IsNullOrWhiteSpace(num))
			{
				return null;
			}

			PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();
			// The region is the last two-letter part of the UI culture name, so "en-US" gives
			// "US"; a culture name with no region gives null.
			string region = GetRegionFromCulture();
			try
			{
				PhoneNumber phoneNumber = phoneUtil.Parse(num, region);
				// When the input has no 'x' extension marker, digits past the country's
				// national-number length are moved into an extension by re-parsing
				// "+<code><main>x<rest>". For example, a US number parsed to national number
				// 212555123499 (12 digits, over 10) is re-parsed as "+12125551234x99".
				if (num.IndexOf('x') < 0)
				{
					// The country code selects the cut-off: 7 digits for DE, 8 for AE, HK and QA,
					// 9 for NL, FR, ES and PT, and 10 for every other code, including the listed
					// AU, CN, BR, NZ and US.
					switch (((PhoneCountryCode)phoneNumber.CountryCode))
					{
						case PhoneCountryCode.DE:
							if (phoneNumber.NationalNumber.ToString().Length > 7)
							{
								phoneNumber = phoneUtil.Parse(string.Format("+{0}{1}x{2}", phoneNumber.CountryCode, phoneNumber.NationalNumber.ToString().Substring(0, 7), phoneNumber.NationalNumber.ToString().Substring(7)), region);
							}
							break;
						case PhoneCountryCode.AE:
						case PhoneCountryCode.HK:
						case PhoneCountryCode.QA:
							if (phoneNumber.NationalNumber.ToString().Length > 8)
							{
								phoneNumber = phoneUtil.Parse(string.Format("+{0}{1}x{2}", phoneNumber.CountryCode, phoneNumber.NationalNumber.ToString().Substring(0, 8), phoneNumber.NationalNumber.ToString().Substring(8)), region);
							}
							break;
						case PhoneCountryCode.NL:
						case PhoneCountryCode.FR:
						case PhoneCountryCode.ES:
						case PhoneCountryCode.PT:
							if (phoneNumber.NationalNumber.ToString().Length > 9)
							{
								phoneNumber = phoneUtil.Parse(string.Format("+{0}{1}x{2}", phoneNumber.CountryCode, phoneNumber.NationalNumber.ToString().Substring(0, 9), phoneNumber.NationalNumber.ToString().Substring(9)), region);
							}
							break;
						case PhoneCountryCode.AU:
						case PhoneCountryCode.CN:
						case PhoneCountryCode.BR:
						case PhoneCountryCode.NZ:
						case PhoneCountryCode.US:
						default:
							if (phoneNumber.NationalNumber.ToString().Length > 10)
							{
								phoneNumber = phoneUtil.Parse(string.Format("+{0}{1}x{2}", phoneNumber.CountryCode, phoneNumber.NationalNumber.ToString().Substring(0, 10), phoneNumber.NationalNumber.ToString().Substring(10)), region);
							}
							break;
					}
				}
				return phoneNumber;
			}
			catch (Exception)
			{
				// FormatPhoneNumber treats this uninitialized number as a failure and returns the
				// raw input.
				return new PhoneNumber(); // Empty output
			}
		}

		private static string GetRegionFromCulture()
		{
			// Splitting on '-' and taking the last part also handles names with a script subtag,
			// so "zh-Hans-CN" gives "CN". A last part that is not exactly two characters, as in
			// "sr-Latn", gives null.
			string[] parts = CultureInfo.CurrentUICulture.Name.Split('-');
			string last = parts[parts.Length - 1];
			return parts.Length > 1 && last.Length == 2 ? last : null;
		}

		public static string FormatPhoneNumber(string num)
		{
			if (string.IsNullOrWhiteSpace(num))
			{
				return num;
			}

			PhoneNumber phoneNumber = GetPhoneNumber(num);
			// An uninitialized result, such as the empty number from a failed parse, falls back to
			// the original string unchanged.
			if (phoneNumber.IsInitialized)
			{
				PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();
				string region = GetRegionFromCulture();
				// Numbers valid for the UI culture's region are shown in national format. All
				// others, including foreign numbers, are shown in international format with the
				// country code.
				if (!phoneUtil.IsValidNumberForRegion(phoneNumber, region))
				{
					return phoneUtil.Format(phoneNumber, PhoneNumberFormat.INTERNATIONAL);
				}
				return phoneUtil.Format(phoneNumber, PhoneNumberFormat.NATIONAL);
			}
			return num;
		}
	}
}
