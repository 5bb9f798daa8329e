/*
 * Fetches autocomplete lists from a web service: a property's inspection templates, equipment,
 * vendors and tenants, plus the property and template lists used by GetCreateInspectionData. Each
 * method builds a string parameter map and passes it, with one of the type keys declared below, to
 * an AutocompleteDataTypeService. It then awaits the request and turns the web response into a
 * DALResponse. Every method maps an HTTP 401 to AuthenticationRequired, a successful response to
 * Item plus Success, any other outcome to a localized error message, and an exception to a fresh
 * response carrying the exception text. The class keeps no state between calls, so the methods can
 * be called in any order.
 */
namespace FacilityManager.DAL
{
    using FacilityManager.Models;
    using FacilityManager.WebAPI;
    using LR = FacilityManager.LocalizationResources.Locale;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading.Tasks;
    using TALRAREL.Mobile.Utils;

    public class AutocompleteDAL
    {
		/// <summary>
		/// These strings are the type keys sent to AutocompleteDataTypeService. PROPERTY and
		/// PROPERTY_OR_LIST also serve as request parameter names, and PROPERTY_OR_LIST and
		/// COMM_INSPECTION_TEMPLATE are also the keys of the dictionary built by
		/// GetCreateInspectionData, so changing a value changes both the request and those lookups.
		/// </summary>
		public static readonly string PROPERTY = "property";
		public static readonly string PROPERTY_OR_LIST = "propertyorlist";
        public static readonly string COMM_INSPECTION_TEMPLATE = "comminspectiontemplate";
        public static readonly string EQUIPMENT_OR_COMPONENT = "equipmentorcomponent";
        public static readonly string VENDOR = "vendor";
        public static readonly string TENANT = "tenant";

		/// <summary>
		/// Loads inspection templates for one property. On success Item holds the service's list
		/// and Success is true. On a 401 only AuthenticationRequired is set. Any other failure sets
		/// only ErrorMessage, leaving Success unassigned.
		/// </summary>
		public async Task<DALResponse<List<ScriptedReportAutoCompleteResult>>> GetInspectionTemplateAutocompleteData(long propId)
        {
            DALResponse<List<ScriptedReportAutoCompleteResult>> response = new DALResponse<List<ScriptedReportAutoCompleteResult>>();
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add(AutocompleteDAL.PROPERTY_OR_LIST, propId.ToString());
                // Every request in this class sends maxrow as the text "0".
                parameters.Add("maxrow", "0");
                // false.ToString() yields "False", capitalized as .NET writes booleans, so that
                // exact text is what the service receives.
                parameters.Add("IsRecTemplate", false.ToString());

                AutocompleteDataTypeService service = new AutocompleteDataTypeService(AutocompleteDAL.COMM_INSPECTION_TEMPLATE, parameters);
                talrarelWebResponse<List<ScriptedReportAutoCompleteResult>> webResponse = await service.SendWebRequestAsync();
                // The 401 check comes before IsSuccess so that expired credentials are reported as
                // AuthenticationRequired rather than as a generic failure. In that branch Item and
                // ErrorMessage stay unset.
                if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (webResponse.IsSuccess)
                {
                    response.Item = webResponse.Response;
                    response.Success = true;
                }
                else
                {
                    response.ErrorMessage = LR.err_pullInspTempData;
                }
            }
            catch (Exception e)
            {
                // The response is rebuilt so that nothing assigned before the exception reaches
                // the caller; only the exception message and Success false are returned.
                response = new DALResponse<List<ScriptedReportAutoCompleteResult>>();
                response.ErrorMessage = e.Message;
                response.Success = false;
                return response;
            }
            return response;
        }

		/// <summary>
		/// Same flow as the template lookup, but with the equipment-or-component type key and
		/// without the IsRecTemplate parameter.
		/// </summary>
		public async Task<DALResponse<List<ScriptedReportAutoCompleteResult>>> GetEquipmentAutocompleteData(long propId)
		{
			DALResponse<List<ScriptedReportAutoCompleteResult>> response = new DALResponse<List<ScriptedReportAutoCompleteResult>>();
			try
			{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add(AutocompleteDAL.PROPERTY_OR_LIST, propId.ToString());
				parameters.Add("maxrow", "0");

				AutocompleteDataTypeService service = new AutocompleteDataTypeService(AutocompleteDAL.EQUIPMENT_OR_COMPONENT, parameters);
				talrarelWebResponse<List<ScriptedReportAutoCompleteResult>> webResponse = await service.SendWebRequestAsync();
				if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
				{
					response.AuthenticationRequired = true;
				}
				else if (webResponse.IsSuccess)
				{
					response.Item = webResponse.Response;
					response.Success = true;
				}
				else
				{
					response.ErrorMessage = LR.err_pullInspTempData;
				}
			}
			catch (Exception e)
			{
				response = new DALResponse<List<ScriptedReportAutoCompleteResult>>();
				response.ErrorMessage = e.Message;
				response.Success = false;
				return response;
			}
			return response;
		}

		/// <summary>
		/// Loads properties and inspection templates together, sending no property id, and returns
		/// them in one dictionary.
		/// </summary>
		public async Task<DALResponse<Dictionary<string, List<ScriptedReportAutoCompleteResult>>>> GetCreateInspectionData()
        {
			DALResponse<Dictionary<string, List<ScriptedReportAutoCompleteResult>>> response = new DALResponse<Dictionary<string, List<ScriptedReportAutoCompleteResult>>>();
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("maxrow", "0");
                // Both services are given the same dictionary instance, so a parameter added here
                // goes to both requests.
                AutocompleteDataTypeService propertyService = new AutocompleteDataTypeService(AutocompleteDAL.PROPERTY_OR_LIST, parameters);
                AutocompleteDataTypeService templateService = new AutocompleteDataTypeService(AutocompleteDAL.COMM_INSPECTION_TEMPLATE, parameters);

                
                // Both requests are started before either is awaited, so they run concurrently and
                // the wait is the longer of the two rather than their sum.
                var propTask = propertyService.SendWebRequestAsync();
                var templateTask = templateService.SendWebRequestAsync();
                // If either request throws, WhenAll rethrows and the catch below turns the
                // exception into an error response. After WhenAll both tasks are complete, so the
                // Result reads that follow do not block.
                await Task.WhenAll(new Task<talrarelWebResponse<List<ScriptedReportAutoCompleteResult>>>[] { propTask, templateTask });
                
                // A 401 from either request takes precedence. Data is returned only when both
                // requests succeed, so a successful list is dropped if the other request fails.
                if (propTask.Result.StatusCode == HttpStatusCode.Unauthorized || templateTask.Result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (propTask.Result.IsSuccess && templateTask.Result.IsSuccess)
                {
					// Callers read the lists back with the same constants used as type keys, for
					// example dictData[AutocompleteDAL.PROPERTY_OR_LIST] for the properties.
					Dictionary<string, List<ScriptedReportAutoCompleteResult>> dictData = new Dictionary<string, List<ScriptedReportAutoCompleteResult>>();
                    dictData.Add(AutocompleteDAL.PROPERTY_OR_LIST, propTask.Result.Response);
                    dictData.Add(AutocompleteDAL.COMM_INSPECTION_TEMPLATE, templateTask.Result.Response);
                    response.Item = dictData;

                    response.Success = true;
                }
                else
                {
                    response.ErrorMessage = LR.err_pullSetup;
                }
            }
            catch (Exception e)
            {
                response = new DALResponse<Dictionary<string, List<ScriptedReportAutoCompleteResult>>>();
                response.ErrorMessage = e.Message;
                response.Success = false;
                return response;
            }
            return response;
        }


        /// <summary>
        /// Vendor lookup for one property. It follows the same flow as the template lookup, with
        /// the vendor type key and the vendor error message.
        /// </summary>
        public async Task<DALResponse<List<ScriptedReportAutoCompleteResult>>> GetVendorAutocompleteData(long propId)
        {
            DALResponse<List<ScriptedReportAutoCompleteResult>> response = new DALResponse<List<ScriptedReportAutoCompleteResult>>();
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add(AutocompleteDAL.PROPERTY_OR_LIST, propId.ToString());
                parameters.Add("maxrow", "0");

                AutocompleteDataTypeService service = new AutocompleteDataTypeService(AutocompleteDAL.VENDOR, parameters);
                talrarelWebResponse<List<ScriptedReportAutoCompleteResult>> webResponse = await service.SendWebRequestAsync();
                if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (webResponse.IsSuccess)
                {
                    response.Item = webResponse.Response;
                    response.Success = true;
                }
                else
                {
                    response.ErrorMessage = LR.err_pullVendorData;
                }
            }
            catch (Exception e)
            {
                response = new DALResponse<List<ScriptedReportAutoCompleteResult>>();
                response.ErrorMessage = e.Message;
                response.Success = false;
                return response;
            }
            return response;
        }


        /// <summary>
        /// Tenant lookup. Unlike the other single-list methods, it passes the property id under the
        /// PROPERTY key instead of PROPERTY_OR_LIST, and a failure reports the lease-data error
        /// message.
        /// </summary>
        public async Task<DALResponse<List<ScriptedReportAutoCompleteResult>>> GetTenantAutocompleteData(long propId)
        {
            DALResponse<List<ScriptedReportAutoCompleteResult>> response = new DALResponse<List<ScriptedReportAutoCompleteResult>>();
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add(AutocompleteDAL.PROPERTY, propId.ToString());
                parameters.Add("maxrow", "0");

                AutocompleteDataTypeService service = new AutocompleteDataTypeService(AutocompleteDAL.TENANT, parameters);
                talrarelWebResponse<List<ScriptedReportAutoCompleteResult>> webResponse = await service.SendWebRequestAsync();
                if (webResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response.AuthenticationRequired = true;
                }
                else if (webResponse.IsSuccess)
                {
                    response.Item = webResponse.Response;
                    response.Success = true;
                }
                else
                {
                    response.ErrorMessage = LR.err_pullLeaseData;
                }
            }
            catch (Exception e)
            {
                response = new DALResponse<List<ScriptedReportAutoCompleteResult>>();
                response.ErrorMessage = e.Message;
                response.Success = false;
                return response;
            }
            return response;
        }
    }
}
