/*
 * Builds a FirebaseUserToken that pairs the given email, as the multitenant user name, with the
 * current Firebase instance ID token. Nothing is sent, and the caller receives the object.
 */
using FacilityManager.Droid;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using Firebase.Iid;
using Android.Preferences;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(StoreFirebaseToken_Droid))]

namespace FacilityManager.Droid
{
  public class StoreFirebaseToken_Droid : IStoreFirebaseToken
  {
    public FirebaseUserToken UploadFirebaseUserToken(string email)
    {
      FirebaseUserToken token = new FirebaseUserToken();
      token.MultitenantUserName = email;
      token.Token = FirebaseInstanceId.Instance.Token;
      return token;
    }
  }
}
