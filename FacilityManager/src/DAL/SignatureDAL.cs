/*
 * Stores signatures in a local SQLite table, keyed by pointer type, record id and signature type,
 * and uploads single signatures to the server. Signatures created locally get negative IDs from
 * GetNewSignatureID, which keeps them below zero. UploadSignature contacts the server only once
 * the signature's RecordId is positive. Unless an exception occurs, it then writes either the
 * server's copy or the local one back to the table. GetDirtySignatures picks out rows flagged
 * IsModified for one type. The DeleteSignatures overloads remove rows by type, by type and record,
 * or by type and a set of records.
 */
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using FacilityManager.WebAPI;
using Plugin.Connectivity;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using TALRAREL.Mobile.BaseData;

namespace FacilityManager.DAL
{
    public class SignatureDAL : talrarelBaseDAL
    {        
        protected override void CreateTables()
        {
            CreateTable<Signature>();
        }

        public void DeleteAll()
        {
            DeleteAll<Signature>();
        }

        public Signature GetSignature(PointerTypeEnum type, long recordId, SignatureTypeEnum signatureType)
        {
            // Returns the first match, or null when none exists.
            return Table<Signature>().Where(s => s.Type == type && s.RecordId == recordId && s.SignatureType == signatureType).FirstOrDefault();
        }

        public List<Signature> GetSignatures(PointerTypeEnum type, long recordId)
        {
            return Table<Signature>().Where(s => s.Type == type && s.RecordId == recordId).ToList();
        }

        public List<Signature> GetDirtySignatures(PointerTypeEnum type)
        {
            return Table<Signature>().Where(s => s.IsModified && s.Type == type).ToList();
        }

        /// <summary>
        /// IDs below zero mark signatures saved only locally, and positive IDs are ignored here.
        /// The next ID is one less than the lowest present: existing -1 and -3 give -4, and no
        /// negative rows give -1.
        /// </summary>
        public long GetNewSignatureID()
        {
            var sigsInTransaction = Table<Signature>().Where(w => w.ID < 0).ToList();
            if (sigsInTransaction != null && sigsInTransaction.Count > 0)
            {
                return sigsInTransaction.Min(w => w.ID) - 1;
            }
            else
            {
                return -1;
            }
        }

        public async Task<DALResponse<Signature>> UploadSignature(Signature sig)
        {
            var response = new DALResponse<Signature>();
            // The response starts as a success holding the caller's signature. When offline, or
            // when RecordId is not yet positive, no request is made and that signature is simply
            // saved locally and reported as successful.
            response.Success = true;
            response.Item = sig;
            try
            {
                if (CrossConnectivity.Current.IsConnected && sig.RecordId > 0)
                {
                    var uploadResponse = await new UploadSignatureService().SendWebRequestAsync(sig);
                    response.Success = uploadResponse.IsSuccess;
                    if (uploadResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response.AuthenticationRequired = true;
                    }
                    else if (uploadResponse.IsSuccess)
                    {
                        response.Item = uploadResponse.Response;
                        // The local SignatureData is copied onto the object the server returned,
                        // so the row stored below keeps it.
                        response.Item.SignatureData = sig.SignatureData;
                    }
                    else
                    {
                        response.ErrorMessage = uploadResponse.ErrorMessage;
                    }
                }
                // This is also reached on the unauthorized and failed-upload paths, where Item is
                // still the caller's signature, so the local copy is still written.
                if (response.Item != null)
                {
                    InsertOrReplace(response.Item);
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from the web call or the insert, turns the response into
                // a failure carrying the exception message.
                response.Success = false;
                response.ErrorMessage = ex.Message;
            }
            finally
            {
                // Runs on every path, whether the upload succeeded, failed or threw.
                CrossConnectivity.Dispose();
            }
            return response;
        }

        public void DeleteSignatures(PointerTypeEnum type)
        {
            try
            {
                Execute($"DELETE FROM Signature WHERE TYPE = {(int)type}");
            }
            catch (Exception ex)
            {
                throw new Exception(Locale.err_deleteSignatures + ":", ex);
            }
        }

        public void DeleteSignatures(PointerTypeEnum type, long recordId)
        {
            try
            {
                Execute($"DELETE FROM Signature WHERE TYPE = {(int)type} AND RecordId = {recordId}");
            }
            catch (Exception ex)
            {
                throw new Exception(Locale.err_deleteSignatures + ":", ex);
            }
        }

        public void DeleteSignatures(PointerTypeEnum type, List<long> recordIds)
        {
            try
            {
                // A null or empty list returns before the IN clause is built. Otherwise ids 5 and
                // 9 produce "IN (5,9)".
                if (recordIds == null || recordIds.Count == 0)
                {
                    return;
                }

                Execute($"DELETE FROM Signature WHERE TYPE = {(int)type} AND RecordId IN ({string.Join(",", recordIds)})");
            }
            catch (Exception ex)
            {
                throw new Exception(Locale.err_deleteSignatures + ":", ex);
            }
        }

        private void DeleteSignaturesForRecord(PointerTypeEnum type, long recordId)
        {
            try
            {
                // Unlike the public overloads, this delete holds Locker while it executes.
                lock (Locker)
                {
                    string sql = $"DELETE FROM Signature WHERE TYPE = {(long)type} AND RecordId = {recordId}";
                    Execute(sql);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(Locale.err_deleteSignatures + ":", ex);
            }
        }
    }
}
