/*
 * Callback for a Google Play Services result that shows a short Android notice: "Saved" when the
 * returned status succeeded, and a Google Fit save error otherwise.
 */
using System;
using Xamarin.Forms;
using Plugin.CurrentActivity;
using bridavel;
using bridavel.Droid;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Fitness;
using Android.Gms.Fitness.Data;
using Android.Gms.Common.Apis;
using Android.Support.V4.App;
using Acr.UserDialogs;
using System.Net.Http;
using System.Net.Http.Headers;
using Android.Net;
using Android.Net.Wifi;
using Android.Telephony;

public class SendMessageResultCallback : Java.Lang.Object, IResultCallback
{
    public void OnResult(Java.Lang.Object result)
    {
        // The cast requires the result to be a Statuses; any other result type throws
        // InvalidCastException before a notice is shown.
        global::Android.Gms.Common.Apis.Statuses statuses = (global::Android.Gms.Common.Apis.Statuses)result;
        if (!statuses.IsSuccess)
        {
            var msg = new MessageAndroid();
            msg.ShortAlert("There was an error saving your data to Google Fit");
            return;
        }
        else
        {
            var msg = new MessageAndroid();
            msg.ShortAlert("Saved");
        }
    }
}
