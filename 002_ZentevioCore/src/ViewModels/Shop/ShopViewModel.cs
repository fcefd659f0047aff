using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.ViewModels.Finance;
using Zentevio.Core.ViewModels.Gallery;
using Zentevio.Core.Stores;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Cloud.Firestore;

namespace Zentevio.Core.ViewModels.Shop;

public sealed record UpdateProductInput(string ProductId, string Name, string Description, double Price, PendingUpload? Image);

/// <summary>
/// The shop: a catalogue of the group's products, backed by
/// <c>groups/{gid}/products/{pid}</c>, with its own <see cref="Order"/>s.
/// Everyone sees the active products; finance managers manage the
/// catalogue — create, edit, and retire (deactivate) rather than delete products.
/// </summary>
public partial class ShopViewModel : ObservableObject, IDisposable
{
    private readonly IFirestoreService _firestore;
    private readonly IFunctionsService _functions;
    private readonly IStorageService _storage;
    private readonly IAuthService _authService;

    /// <summary>
    /// Listens to the order the member is currently paying, in <c>Processing</c>,
    /// so the buyer sees their order confirmed the moment the backend
    /// flips it to <c>PAID</c>.
    /// </summary>
    private IDisposable? _orderConfirmationListener;

    /// <summary>Cancels the "still confirming" nudge once the order confirms in time.</summary>
    private CancellationTokenSource? _paymentTimeoutCts;

    /// <summary>The in-flight order's ID, so the listener can proceed to <c>Paid</c>.</summary>
    private string? _payingOrderId;

    /// <summary>The group's full catalogue including inactive (retired) products — managers only.</summary>
    private IDisposable? _allProductsListener;
    private IReadOnlyList<ShopProduct>? _allProducts;
    /// <summary>Tracks if <c>_allProducts</c> listener is active, so we don't accidentally keep a stale listening state across sessions or permission changes.</summary>
    private bool _allProductsListenerActive;

    public GroupSessionStore Session { get; }

    public ShopViewModel(
        IFirestoreService firestore,
        IFunctionsService functions,
        IStorageService storage,
        IAuthService authService,
        GroupSessionStore session)
    {
        _firestore = firestore;
        _functions = functions;
        _storage = storage;
        _authService = authService;
        Session = session;

        // Any session property change re-evaluates the manager listener, so a member who loses
        // finance rights, or a group that is left, stops the full-catalogue listener and clears
        // its cached list.
        Session.PropertyChanged += Session_PropertyChanged;
        RefreshAllProductsListener();
    }

    private void Session_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) =>
        RefreshAllProductsListener();

    /// <summary>
    /// Keeps the full catalogue (incl. retired products) synced while the current
    /// member can manage it, and drops the listener the moment that changes.
    /// </summary>
    private void RefreshAllProductsListener()
    {
        var group = Session.Group;
        if (group == null)
        {
            _allProductsListener?.Dispose();
            _allProductsListener = null;
            _allProductsListenerActive = false;
            _allProducts = null;
        }
        else if (IsFinanceManager && !_allProductsListenerActive)
        {
            _allProductsListenerActive = true;
            _allProductsListener = _firestore.ListenCollection<ShopProduct>(
                $"groups/{group.Id}/products",
                products =>
                {
                    // Raising Products rather than a field-specific name makes the screen re-sort
                    // and swap from Session.Products to the full catalogue once the first snapshot
                    // lands.
                    _allProducts = products;
                    OnPropertyChanged(nameof(Products));
                },
                error => ErrorMessage = error.Message);
        }
        else if (!IsFinanceManager && _allProductsListenerActive)
        {
            _allProductsListener?.Dispose();
            _allProductsListener = null;
            _allProductsListenerActive = false;
            _allProducts = null;
        }
    }

    public GroupPermissions Permissions => GroupPermissions.For(Session.Members, _authService.CurrentUser?.Uid);
    public bool IsFinanceManager => Permissions.IsFinanceManager;

    /// <summary>
    /// The catalogue as shown on screen. Managers see the full catalogue,
    /// including retired (inactive) products which read as unavailable; everyone
    /// else sees only the active products.
    /// </summary>
    public IReadOnlyList<ShopProduct> Products =>
        (IsFinanceManager ? _allProducts ?? Session.Products : Session.Products)!
        .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
        .ToList();

    /// <summary>Pick / capture a photo before calling this.</summary>
    [RelayCommand]
    private async Task CreateProductAsync(NewProductInput input)
    {
        if (Session.Group is not { } group || _authService.CurrentUser is not { } user
            || !IsFinanceManager || string.IsNullOrWhiteSpace(input.Name)) return;
        await MutateAsync(async () =>
        {
            // The product id is also the Storage path segment, so the image can
            // upload before the document exists.
            var productId = Guid.NewGuid().ToString("N");
            var images = new List<string>();
            // The upload runs before the document write; if the write then fails, the image stays
            // in Storage without a product referencing it, and MutateAsync reports the error.
            if (input.Image is { } pending)
            {
                using var stream = new MemoryStream(pending.Bytes);
                images.Add(await _storage.UploadAsync(
                    $"groups/{group.Id}/shop/{productId}/{Guid.NewGuid():N}",
                    stream, pending.ContentType, user.Uid, CancellationToken.None));
            }
            var product = new ShopProduct
            {
                Id = productId,
                GroupId = group.Id,
                Name = input.Name.Trim(),
                Description = input.Description.Trim(),
                Price = input.Price,
                Active = true,
                CreatedBy = user.Uid,
                CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow),
                Images = images
            };
            await _firestore.SetDocumentAsync($"groups/{group.Id}/products/{productId}", product);
        });
    }

    [RelayCommand]
    private Task UpdateProductAsync(UpdateProductInput input)
    {
        if (Session.Group is not { } group || _authService.CurrentUser is not { } user
            || !IsFinanceManager || string.IsNullOrWhiteSpace(input.Name)) return Task.CompletedTask;
        
        // We need the existing product to preserve the old image if none is provided
        var existing = Products.FirstOrDefault(p => p.Id == input.ProductId);
        if (existing == null) return Task.CompletedTask;

        return MutateAsync(async () =>
        {
            // With no new photo the existing image list is written back unchanged; a new photo
            // replaces the whole list with that single image rather than appending.
            var images = existing.Images;
            if (input.Image is { } pending)
            {
                using var stream = new MemoryStream(pending.Bytes);
                var newImage = await _storage.UploadAsync(
                    $"groups/{group.Id}/shop/{input.ProductId}/{Guid.NewGuid():N}",
                    stream, pending.ContentType, user.Uid, CancellationToken.None);
                images = new List<string> { newImage };
            }

            await _firestore.UpdateAsync($"groups/{group.Id}/products/{input.ProductId}", new Dictionary<string, object?>
            {
                ["name"] = input.Name.Trim(),
                ["description"] = input.Description.Trim(),
                ["price"] = input.Price,
                ["images"] = images
            });
        });
    }

    [RelayCommand]
    private Task SetProductActiveAsync(ShopProduct product)
    {
        if (Session.Group is not { } group || !IsFinanceManager) return Task.CompletedTask;
        // The new state is the inverse of the passed-in snapshot, so calling twice with the same
        // stale product writes the same value twice instead of toggling back.
        return MutateAsync(() => _firestore.UpdateAsync(
            $"groups/{group.Id}/products/{product.Id}",
            new Dictionary<string, object?> { ["active"] = !product.Active }));
    }

    /// <summary>
    /// Creates the pending order with a one-line request (one checkout per
    /// product tapped). Returns the Stripe PaymentSheet parameters, or null if
    /// the call failed — <see cref="PaymentErrorMessage"/> says why. The order
    /// stays PENDING until the backend confirms payment, so don't treat a
    /// returned order as paid.
    /// </summary>
    public async Task<(string ClientSecret, string? ConnectedAccountId)?> PrepareCheckoutAsync(ShopProduct product)
    {
        // With no group this returns null without touching PaymentPhase or PaymentErrorMessage, so
        // callers cannot tell it apart from a failed call by the error text.
        if (Session.Group is not { } group) return null;
        PaymentPhase = PaymentPhase.Preparing;
        PaymentErrorMessage = null;
        try
        {
            var response = await _functions.CallAsync<CreateOrderPaymentIntentRequest, CreateOrderPaymentIntentResponse>(
                "createOrderPaymentIntent",
                new CreateOrderPaymentIntentRequest(
                    group.Id,
                    new List<OrderLineRequest> { new(product.Id, 1) }));
            // Kept so a later completed checkout knows which order document to watch; ResetPayment
            // is the only place that clears it.
            _payingOrderId = response.OrderId;
            return (response.ClientSecret, response.ConnectedAccountId);
        }
        catch (Exception ex)
        {
            PaymentPhase = PaymentPhase.Failed;
            PaymentErrorMessage = ex.Message;
            return null;
        }
    }

    /// <summary>
    /// Feeds the outcome of a Stripe checkout back in. Called by whichever shell
    /// presents the checkout, so the checkout itself doesn't live in this view model.
    /// </summary>
    /// <param name="errorMessage">Non-null when the checkout failed; null when the customer cancelled.</param>
    public void HandleCheckoutOutcome(bool completed, string? errorMessage)
    {
        if (!completed)
        {
            // A null error means the customer cancelled, which returns to Idle with no message;
            // any error text moves to Failed and is shown.
            PaymentPhase = errorMessage == null ? PaymentPhase.Idle : PaymentPhase.Failed;
            PaymentErrorMessage = errorMessage;
            return;
        }
        WaitForBackendConfirmation();
    }

    /// <summary>
    /// Stripe has taken the money, but the backend needs a moment to
    /// confirm — so watch the order document rather than assuming.
    /// </summary>
    private void WaitForBackendConfirmation()
    {
        // Without a group or a prepared order there is nothing to watch, and the phase stays where
        // it was.
        if (Session.Group is not { } group || _payingOrderId is not { } orderId) return;
        // Tears down any earlier listener and timer first, so a second completed checkout never
        // leaves two listeners writing PaymentPhase or an old timer flagging the new payment.
        StopWaitingForConfirmation();
        PaymentPhase = PaymentPhase.Processing;
        _orderConfirmationListener = _firestore.ListenDocument<Order>(
            $"groups/{group.Id}/orders/{orderId}",
            order =>
            {
                // Snapshots that arrive before the backend marks the order PAID, including a null
                // document, are ignored, and the phase stays Processing until the timer or a PAID
                // snapshot changes it.
                if (order?.PaymentStatus != OrderPaymentStatus.PAID) return;
                // Disposing the listener from inside its own callback also cancels the 30-second
                // timer, so a confirmation inside the window never shows StillConfirming.
                StopWaitingForConfirmation();
                PaymentPhase = PaymentPhase.Paid;
            },
            error => PaymentErrorMessage = error.Message);

        _paymentTimeoutCts = new CancellationTokenSource();
        // The timer only moves Processing to StillConfirming; if the listener has already set
        // Paid, or a reset moved the phase elsewhere, the phase check leaves it alone.
        // OnlyOnRanToCompletion means a cancelled delay never runs this continuation at all.
        Task.Delay(TimeSpan.FromSeconds(30), _paymentTimeoutCts.Token).ContinueWith(t =>
        {
            if (t.IsCanceled || PaymentPhase != PaymentPhase.Processing) return;
            PaymentPhase = PaymentPhase.StillConfirming;
        }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
    }

    private void StopWaitingForConfirmation()
    {
        _orderConfirmationListener?.Dispose();
        _orderConfirmationListener = null;
        _paymentTimeoutCts?.Cancel();
        _paymentTimeoutCts = null;
    }

    [RelayCommand]
    private void ResetPayment()
    {
        StopWaitingForConfirmation();
        PaymentPhase = PaymentPhase.Idle;
        PaymentErrorMessage = null;
        _payingOrderId = null;
    }

    private async Task MutateAsync(Func<Task> action)
    {
        // Clears the previous error first, so a successful mutation removes an old message; any
        // exception is turned into ErrorMessage instead of propagating to the command.
        ErrorMessage = null;
        try { await action(); }
        catch (Exception ex) { ErrorMessage = ex.Message; }
    }

    /// <summary>
    /// Releases the listeners and timer, and stops following the session.
    /// </summary>
    public void Dispose()
    {
        Session.PropertyChanged -= Session_PropertyChanged;
        StopWaitingForConfirmation();
        _allProductsListener?.Dispose();
    }

    [ObservableProperty] private string? _errorMessage;

    /// <summary>Progress of the in-flight payment. Drives the shop's progress overlay.</summary>
    [ObservableProperty] private PaymentPhase _paymentPhase = PaymentPhase.Idle;

    [ObservableProperty] private string? _paymentErrorMessage;
}
