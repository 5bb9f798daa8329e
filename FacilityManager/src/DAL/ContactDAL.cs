namespace FacilityManager.DAL
{
    using FacilityManager.Models;
    using FacilityManager.Utils;
    using FacilityManager.WebAPI;
    using LR = FacilityManager.LocalizationResources.Locale;
    using Plugin.Connectivity;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using TALRAREL.Mobile.BaseData;
    using TALRAREL.Mobile.Models;
    using TALRAREL.Mobile.Utils;

    /// <summary>
    /// Loads tenant and vendor contacts from the server and keeps a local SQLite copy to use
    /// offline or after a server failure.
    /// </summary>
    public class ContactDAL : talrarelBaseDAL
    {
        protected override void CreateTables()
        {
            base.CreateTable<Contact>();
        }

        /// <summary>
        /// Gets local or web-based contacts.
        /// </summary>
        /// <param name="propId">Id of the property the contacts belong to</param>
        /// <param name="tenantVendorId">Id of an inspected tenant or vendor</param>
        public async Task<DALResponse<List<Contact>>> GetContacts(ContactTypeEnum type, long propId, long tenantVendorId)
        {
            DALResponse<List<Contact>> response = new DALResponse<List<Contact>>();
            // Property contacts are cached under the property id and lease or vendor contacts under
            // the lease or vendor id, so lookups must use the same key as storing.
            long relevantId = type == ContactTypeEnum.Property ? propId : tenantVendorId;
            try
            {
                // first get web, then store
                if (CrossConnectivity.Current.IsConnected)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("propid", propId.ToString());
                    parameters.Add("objectid", tenantVendorId.ToString());
                    parameters.Add("type", type.ToString());
                    GetContactsService webService = new GetContactsService(parameters);
                    talrarelWebResponse<List<Contact>> webResponse = await webService.SendWebRequestAsync();
                    // After a server failure Success stays false even when cached contacts are
                    // returned, so the caller sees both the error and the fallback list.
                    response.Success = webResponse.IsSuccess;

                    if (webResponse.IsSuccess)
                    { // Case success:
                        // The cache is written before the list is returned; StoreContacts also
                        // changes RecordId, ContactType and LastPulledDate on the returned
                        // objects.
                        StoreContacts(webResponse.Response, type, relevantId);
                        response.Item = webResponse.Response;
                    }
                    else
                    { // Case Failure
                        response.ErrorMessage = webResponse.ErrorMessage;

                        // get from local
                        List<Contact> contacts = Table<Contact>().ToList();
                        if (contacts != null && contacts.Count() > 0)
                        {
                            // Only the contacts stored under this record and contact type are
                            // returned.
                            response.Item = contacts.Where(c => c.RecordId == relevantId && c.ContactType == type).ToList();
                        }
                    }
                }
                else
                { // Case offline
                    // get from local
                    List<Contact> contacts = Table<Contact>()?.ToList();
                    if (contacts != null && contacts.Count() > 0)
                    {
                        response.Item = contacts.Where(c => c.RecordId == relevantId && c.ContactType == type).ToList();
                    }

                    // Offline, an empty match counts as a failure so the user is told a connection
                    // is needed.
                    if (response.Item != null && response.Item.Count() > 0)
                    {
                        response.Success = true;
                    }
                    else
                    { // failure
                        response.ErrorMessage = LR.err_tempConnReq;
                    }
                }
            }
            catch (Exception e)
            {
                // After an exception Item is null and Success is at its default value.
                response = new DALResponse<List<Contact>>();
                response.ErrorMessage = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Stores contacts in local storage
        /// </summary>
        /// <param name="recordId">For tenants this is the property id, for vendors the id of the inspected vendor</param>
        public void StoreContacts(List<Contact> contacts, ContactTypeEnum contactType, long recordId)
        {
            // A null or empty list is ignored, so earlier cached contacts for this record stay in
            // place and are never cleared.
            if (contacts == null || contacts.Count == 0)
            {
                return;
            }
            // The pull date keeps only the local calendar day, dropping the time.
            DateTime pullDate = DateTime.Now.Date;
            foreach (Contact contact in contacts)
            {
                contact.RecordId = recordId;
                contact.ContactType = contactType;
                contact.LastPulledDate = pullDate;
            }
            // The write replaces rows by primary key; old contacts for this record that the server
            // no longer returns stay in the cache.
            InsertOrReplaceAll(contacts);
        }
    }
}
