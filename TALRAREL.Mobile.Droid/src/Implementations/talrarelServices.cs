/*
 * Performs device actions for the shared IServices interface on Android: placing a call, opening
 * an SMS or email composer, and ending the process. Each intent is started through the main
 * activity captured when the service is constructed.
 */
using System;

using Android.Content;
using Android.Net;
using AndroidX.Core.App;
using AndroidX.Core.Content;

using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Interfaces;

using static TALRAREL.Mobile.Utils.talrarelDatabaseLogging;

[assembly: Xamarin.Forms.Dependency(typeof(TALRAREL.Mobile.Droid.Implementations.talrarelServices))]

namespace TALRAREL.Mobile.Droid.Implementations
{
    public class talrarelServices : IServices
    {
        talrarelMainActivity activityServices;
        public talrarelServices()
        {
            // Captured once, so every later StartActivity goes through this instance; a current
            // activity of another type makes this cast throw.
            activityServices = (talrarelMainActivity)talrarelCurrentActivity.Current.Activity;
        }

        /// <summary>
        /// Does nothing for a blank number or when CALL_PHONE is not granted, and never requests
        /// the permission. The number is parsed unchanged as the intent data, with no scheme added.
        /// </summary>
        public void MakePhoneCall(string phoneNumber)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(phoneNumber))
                {
                    if (ContextCompat.CheckSelfPermission(talrarelCurrentActivity.Current.Activity, Android.Manifest.Permission.CallPhone) ==
               Android.Content.PM.Permission.Granted)
                    {
                        var callIntent = new Intent(Intent.ActionCall);
                        callIntent.SetData(Android.Net.Uri.Parse(phoneNumber));
                        activityServices.StartActivity(callIntent);
                    }


                }
            }
            catch(Exception ex)
            {
                talrarelDatabaseLogging.SaveLog("talrarelServices.Droid: MakePhoneCall, " + ex.Message, talrarelLogType.ERROR);
            }


        }

        /// <summary>
        /// Same checks as MakePhoneCall, but with SEND_SMS and an ACTION_SENDTO intent; failures
        /// are logged rather than thrown.
        /// </summary>
        public void SendSMS(string phoneNumber)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(phoneNumber))
                {
                    if (ContextCompat.CheckSelfPermission(talrarelCurrentActivity.Current.Activity, Android.Manifest.Permission.SendSms) ==
                    Android.Content.PM.Permission.Granted)
                    {
                        var smsIntent = new Intent(Intent.ActionSendto);
                        smsIntent.SetData(Android.Net.Uri.Parse(phoneNumber));
                        activityServices.StartActivity(smsIntent);
                    }
                }
            }
            catch(Exception ex)
            {
                talrarelDatabaseLogging.SaveLog("talrarelServices.Droid: SendSMS, " + ex.Message, talrarelLogType.ERROR);
            }

        }

        /// <summary>
        /// Unlike the two methods above, adds the mailto: scheme itself, checks neither the address
        /// nor a permission, and lets exceptions reach the caller.
        /// </summary>
        public void SendEmail(string emailId)
        {
            var smsIntent = new Intent(Intent.ActionSendto);
            smsIntent.SetData(Android.Net.Uri.Parse("mailto:" + emailId));
            activityServices.StartActivity(smsIntent);
        }

        public void CloseApplication()
        {
            // Ends the whole process at once with exit code 0.
            Java.Lang.JavaSystem.Exit(0);
        }
    }
}
