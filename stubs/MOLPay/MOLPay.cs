// Stand-in for the MOLPay (Razer) payment SDK's gateway view (a payment service: not rebuilt here).
// It shows what would be paid and takes no payment: the result callback is never called, so the
// payment stays unpaid.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

public class MOLPay : ContentView
{
    public MOLPay(string assetPath, Dictionary<string, object> paymentDetails, Action<string> callback)
    {
        paymentDetails.TryGetValue("mp_amount", out var amount);
        paymentDetails.TryGetValue("mp_currency", out var currency);
        Content = new Label
        {
            Text = $"Payment gateway stand-in: {currency} {amount} is not paid.",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };
    }
}
