/*
 * Uploads a Firebase user token for an email and returns a FirebaseUserToken.
 */
using FacilityManager.Models;

namespace FacilityManager.Interfaces
{
    public interface IStoreFirebaseToken
    {
        FirebaseUserToken UploadFirebaseUserToken(string email);
    }
}
