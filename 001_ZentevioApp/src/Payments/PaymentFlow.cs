/*
 * Runs a card payment inside a modal dialog and returns an outcome for the caller. The caller's
 * keys and account id are written into an inline HTML page that is loaded into an embedded
 * browser. That page reports back as a JSON message, and the reply completes a
 * TaskCompletionSource. The method then awaits whichever finishes first, the page's reply or the
 * dialog closing, and turns either into one outcome record.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Zentevio.App.Payments;

/// <summary>
/// Completed is true only when the page reported "completed". ErrorMessage is null when the user
/// cancelled.
/// </summary>
public sealed record StripePaymentOutcome(bool Completed, string? ErrorMessage);

/// <summary>
/// Shows a Stripe-hosted card-entry form in a <see cref="WebView2"/> inside a
/// <see cref="ContentDialog"/>. Completion is detected via a <c>postMessage</c> bridge
/// (<c>window.chrome.webview.postMessage(JSON.stringify({status:"completed"}))</c>
/// after the page confirms the <c>PaymentIntent</c>).
/// </summary>
public static class StripePaymentDialog
{
    public static async Task<StripePaymentOutcome> ShowAsync(
        XamlRoot xamlRoot, string publishableKey, string clientSecret, string connectedAccountId)
    {
        var webView = new WebView2 { Width = 420, Height = 480 };
        // CoreWebView2 is not usable until this await finishes, so the message handler and
        // navigation must come after it.
        await webView.EnsureCoreWebView2Async();

        var tcs = new TaskCompletionSource<StripePaymentOutcome>();
        // The handler is attached before the page is loaded, so an early reply from the page
        // cannot be missed.
        webView.CoreWebView2.WebMessageReceived += (_, args) =>
        {
            var message = args.TryGetWebMessageAsString();
            // Empty messages are ignored and leave the task unsettled.
            if (string.IsNullOrEmpty(message)) return;
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(message);
                // A missing "status" property throws here, and the catch below turns that into a
                // failed outcome.
                var status = doc.RootElement.GetProperty("status").GetString();
                var errorMessage = doc.RootElement.TryGetProperty("message", out var m) ? m.GetString() : null;
                // Any status other than "completed", such as "error", yields Completed false plus
                // the page's message. Only the first message settles the task, because
                // TrySetResult returns false once a result is set.
                tcs.TrySetResult(new StripePaymentOutcome(status == "completed", errorMessage));
            }
            catch
            {
                tcs.TrySetResult(new StripePaymentOutcome(Completed: false, ErrorMessage: "Uventet svar fra betalingsvinduet."));
            }
        };

        // The handler then reads from this inline page rather than from a remote URL.
        webView.CoreWebView2.NavigateToString(BuildHtml(publishableKey, clientSecret, connectedAccountId));

        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = Localization.Localize.Get("AutoCs_Payments_StripePaymentDialog_cs_12xy19x", "Betal med kort"),
            Content = webView,
            CloseButtonText = Localization.Localize.Get("AutoCs_Payments_StripePaymentDialog_cs_g688h6", "Annullér"),
        };

        var dialogTask = dialog.ShowAsync();
        // WhenAny returns whichever task finished, so comparing it with tcs.Task tells a page
        // reply apart from the user closing the dialog.
        var finished = await Task.WhenAny(dialogTask.AsTask(), tcs.Task);

        if (finished == tcs.Task)
        {
            // The page's reply ended the flow, so the still-open dialog is closed from code.
            dialog.Hide();
            // The task has already completed, so this await returns at once with the page's
            // outcome.
            return await tcs.Task;
        }

        // Treated as a cancel when the dialog itself closed first.
        return new StripePaymentOutcome(Completed: false, ErrorMessage: null);
    }

    /// <summary>
    /// JSON serialisation yields a quoted, escaped string literal, so a value containing quotes or
    /// backslashes cannot break the generated script.
    /// </summary>
    private static string JsString(string value) => JsonSerializer.Serialize(value);

    /// <summary>
    /// With the $$ raw string, only {{ }} interpolates, which lets the single braces in the CSS and
    /// JavaScript pass through literally.
    /// </summary>
    private static string BuildHtml(string publishableKey, string clientSecret, string connectedAccountId) => $$"""
        <!DOCTYPE html>
        <html>
        <head>
        <meta charset="utf-8" />
        <script src="https://js.stripe.com/v3/"></script>
        <style>
          body { font-family: Segoe UI, sans-serif; margin: 16px; background: #202020; color: #f0f0f0; }
          #payment-element { margin-bottom: 16px; }
          #pay-button { background: #ffffff; color: #000000; border: none; padding: 10px 16px;
                        border-radius: 6px; width: 100%; font-weight: 600; cursor: pointer; font-size: 14px; }
          #pay-button:disabled { opacity: 0.5; }
          #error-message { color: #ff8080; margin-top: 8px; font-size: 13px; }
        </style>
        </head>
        <body>
          <div id="payment-element"></div>
          <button id="pay-button">Betal</button>
          <div id="error-message"></div>
          <script>
            const stripe = Stripe({{JsString(publishableKey)}}, { stripeAccount: {{JsString(connectedAccountId)}} });
            const clientSecret = {{JsString(clientSecret)}};
            const elements = stripe.elements({ clientSecret });
            const paymentElement = elements.create("payment");
            paymentElement.mount("#payment-element");

            const button = document.getElementById("pay-button");
            const errorDiv = document.getElementById("error-message");

            button.addEventListener("click", async () => {
              button.disabled = true;
              errorDiv.textContent = "";
              const { error } = await stripe.confirmPayment({
                elements,
                clientSecret,
                confirmParams: { return_url: "https://payments.example/stripe-return" },
                redirect: "if_required"
              });
              if (error) {
                errorDiv.textContent = error.message || "Betalingen mislykkedes.";
                button.disabled = false;
                window.chrome.webview.postMessage(JSON.stringify({ status: "error", message: error.message || "Betalingen mislykkedes." }));
              } else {
                window.chrome.webview.postMessage(JSON.stringify({ status: "completed" }));
              }
            });
          </script>
        </body>
        </html>
        """;
}
