/*
 * Adapter that lets C# delegates receive Facebook SDK login outcomes. Each IFacebookCallback
 * method forwards to the matching Handle property, and success results are cast to TResult first.
 */
using System;
using bridavel.Droid;
using Java;


using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using bridavel;
using Xamarin.Forms;
using Plugin.CurrentActivity;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;

namespace bridavel.Droid
{
    public class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback where TResult : Java.Lang.Object
    {
        public Action HandleCancel { get; set; }
        public Action<FacebookException> HandleError { get; set; }
        public Action<TResult> HandleSuccess { get; set; }

        public void OnCancel()
        {
            // Copying the delegate to a local before the null check keeps a concurrent reset to
            // null from causing a null call; an unset handler makes the event a no-op.
            var c = HandleCancel;
            if (c != null)
                c();
        }

        public void OnError(FacebookException error)
        {
            var c = HandleError;
            if (c != null)
                c(error);
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            var c = HandleSuccess;
            // JavaCast converts the Java result to TResult; a result of another Java type throws.
            if (c != null)
                c(result.JavaCast<TResult>());
        }
    }


}
