using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Google.Cloud.Firestore;
using Grpc.Core;
using Zentevio.Core.Abstractions;
using Zentevio.Core.Functions;
using Zentevio.Core.Models;
using Zentevio.Core.Permissions;
using Zentevio.Core.Stores;

namespace Zentevio.Core.ViewModels.Finance;

/// <summary>
/// finance screen. a finance manager sees every member's fees and marks them paid or unpaid;
/// every signed-in member also gets a listener over their own fees, and can pay a fee by card.
/// </summary>
public partial class FinanceViewModel : ObservableObject, System.IDisposable
{
    private readonly IFirestoreService _firestore;
    private readonly IFunctionsService _functions;
    private readonly IAuthService _authService;
    private System.IDisposable _allFeesListener;
    private System.IDisposable _myFeesListener;
    private bool _allFeesListenerStarted;
    private bool _myFeesListenerStarted;
    private string _listenersGroupId;

    public GroupSessionStore Session { get; }

    [ObservableProperty]
    private IReadOnlyList<MembershipFee> _fees = System.Array.Empty<MembershipFee>();

    [ObservableProperty]
    private IReadOnlyList<MembershipFee> _myFees = System.Array.Empty<MembershipFee>();

    [ObservableProperty]
    private string _errorMessage;

    public FinanceViewModel(
        IFirestoreService firestore,
        IFunctionsService functions,
        IAuthService authService,
        GroupSessionStore session)
    {
        _firestore = firestore;
        _functions = functions;
        _authService = authService;
        Session = session;
        Session.PropertyChanged += Session_PropertyChanged;
        TryStartListeners();
    }

    public GroupPermissions Permissions =>
        GroupPermissions.For(Session.Members, _authService.CurrentUser?.Uid);

    public bool IsFinanceManager => Permissions.IsFinanceManager;

    private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(GroupSessionStore.Members) or nameof(GroupSessionStore.Group))
        {
            TryStartListeners();
            // IsFinanceManager is derived from Session.Members, so its change has to be raised by
            // hand.
            OnPropertyChanged(nameof(IsFinanceManager));
        }
    }

    // a finance manager gets a listener over every fee; any signed-in member listens to their
    // own fees. each listener is guarded by its own flag, so it's safe to call on every session
    // change -- each one is started at most once per group the screen shows.
    private void TryStartListeners()
    {
        var group = Session.Group;
        // without a group there is no collection path. The call is retried when Group or Members
        // change.
        if (group is null)
        {
            return;
        }
        // another group stops both listeners and clears the previous group's fees before they
        // start again on it.
        if (group.Id != _listenersGroupId)
        {
            _allFeesListener?.Dispose();
            _myFeesListener?.Dispose();
            _allFeesListenerStarted = _myFeesListenerStarted = false;
            Fees = MyFees = System.Array.Empty<MembershipFee>();
            _listenersGroupId = group.Id;
        }
        // Members may arrive after Group. The manager listener then starts on that later change,
        // once permissions can be computed.
        if (!_allFeesListenerStarted && IsFinanceManager)
        {
            // the flag is set before the listener is created, so a session change raised during
            // setup cannot start a second one.
            _allFeesListenerStarted = true;
            // unfiltered; sorted locally by due date, newest first.
            _allFeesListener = _firestore.ListenCollection<MembershipFee>(
                $"groups/{group.Id}/membershipFees",
                fees => Fees = fees.OrderByDescending(f => f.DueDate.ToDateTime()).ToList(),
                error => ErrorMessage = error.Message);
        }

        // "my fees" is always filtered to the caller's own records by memberId; sorted locally,
        // same as the all-fees listener.
        if (!_myFeesListenerStarted && _authService.CurrentUser?.Uid is { } uid)
        {
            _myFeesListenerStarted = true;
            _myFeesListener = _firestore.ListenCollectionWhereEqualTo<MembershipFee>(
                $"groups/{group.Id}/membershipFees",
                "memberId", uid,
                fees => MyFees = fees.OrderByDescending(f => f.DueDate.ToDateTime()).ToList(),
                error => ErrorMessage = error.Message);
        }
    }

    // a stripe-provider fee is never toggled by hand; its paid state comes from the backend.
    public static bool CanToggleManually(MembershipFee fee) => fee.PaymentProvider != "stripe";

    [RelayCommand]
    private Task TogglePaidAsync(MembershipFee fee)
    {
        var group = Session.Group;
        // these repeat the screen's own checks, so a stale command cannot toggle a fee without
        // rights or a stripe fee.
        if (group is null || !IsFinanceManager || !CanToggleManually(fee))
        {
            return Task.CompletedTask;
        }
        // the new state is the opposite of the passed snapshot of the fee, not of a fresh read.
        var isPaid = !fee.IsPaid;
        // delete, not null-assign, so an unpaid fee has no paidAt field at all.
        var fields = new Dictionary<string, object>
        {
            ["isPaid"] = isPaid,
            ["paidAt"] = isPaid ? Timestamp.FromDateTime(System.DateTime.UtcNow) : FieldValue.Delete,
        };
        // marking the fee paid also approves the member's attendee doc of the fee's activity.
        return MutateAsync(async () =>
        {
            // the fee is written first. If this throws, no approval is attempted and the message
            // lands in ErrorMessage through MutateAsync.
            await _firestore.UpdateAsync($"groups/{group.Id}/membershipFees/{fee.Id}", fields);

            var activityId = fee.ActivityId;
            // marking a fee unpaid leaves any earlier attendee approval as it is.
            if (isPaid)
            {
                // a fee with no linked activity has nothing to approve.
                if (activityId is not null)
                {
                    try
                    {
                        await _firestore.UpdateAsync(
                            $"groups/{group.Id}/activities/{activityId}/attendees/{fee.MemberId}",
                            new Dictionary<string, object> { ["isApproved"] = true });
                    }
                    catch (RpcException ex) when (ex.StatusCode == StatusCode.NotFound) { /* no attendee doc, member wasn't registered; nothing to approve */ }
                }
            }
        });
    }

    [ObservableProperty]
    private PaymentPhase _paymentPhase;

    /// <summary>
    /// failure text for the overlay's Failed phase. kept separate from [ErrorMessage] so a
    /// payment failure doesn't look like a fees-listener failure on the screen behind the overlay.
    /// </summary>
    [ObservableProperty]
    private string _paymentErrorMessage;

    private string _payingFeeId;
    private System.IDisposable _paymentConfirmationListener;
    private CancellationTokenSource _paymentTimeoutCts;

    /// <summary>
    /// step 1: asks the server to create a stripe payment intent for [fee]. on success returns its
    /// client secret plus the connected account id for the native card sheet.
    /// </summary>
    public async Task<(string ClientSecret, string ConnectedAccountId)?> PrepareCardPaymentAsync(MembershipFee fee)
    {
        var group = Session.Group;
        // without a fee id there is no document to pay or watch. Null is returned before any phase
        // change, so the overlay state is left as it was.
        if (group is null || string.IsNullOrEmpty(fee.Id))
        {
            return null;
        }
        PaymentPhase = PaymentPhase.Preparing;
        PaymentErrorMessage = null;
        // remembered here because HandleCardPaymentOutcome receives no fee. Step 2 finds the
        // document through this id.
        _payingFeeId = fee.Id;
        try
        {
            var response = await _functions.CallAsync<CreatePaymentIntentRequest, CreatePaymentIntentResponse>(
                "createPaymentIntent",
                new CreatePaymentIntentRequest(group.Id, fee.Id));
            return (response.ClientSecret, response.ConnectedAccountId);
        }
        catch (System.Exception ex)
        {
            // a failure to create the intent ends in Failed, so no sheet should be shown for a
            // null result.
            PaymentPhase = PaymentPhase.Failed;
            PaymentErrorMessage = ex.Message;
            return null;
        }
    }

    /// <summary>
    /// step 2: called once the native sheet has reported a result. on completion this waits on
    /// the backend instead of flipping to Paid directly. when not completed, a null
    /// [errorMessage] returns to Idle, otherwise the phase becomes Failed.
    /// </summary>
    public void HandleCardPaymentOutcome(bool completed, string? errorMessage)
    {
        if (!completed)
        {
            // a cancelled sheet is not a failure -- back to a clean slate, no error copy.
            PaymentPhase = errorMessage is null ? PaymentPhase.Idle : PaymentPhase.Failed;
            PaymentErrorMessage = errorMessage;
            return;
        }
        // completion from the sheet is not proof of payment. Paid is only set once the backend
        // writes isPaid on the fee.
        WaitForBackendConfirmation();
    }

    /// <summary>
    /// watches the fee's own document for the backend marking it paid. after 30s with no change
    /// this moves to [PaymentPhase.StillConfirming].
    /// </summary>
    private void WaitForBackendConfirmation()
    {
        var group = Session.Group;
        if (group is null || _payingFeeId is null)
        {
            return;
        }
        // clears any earlier listener and timer first, so a second completed sheet never leaves
        // two confirmation listeners or two timeouts running.
        StopWaitingForConfirmation();
        PaymentPhase = PaymentPhase.Processing;
        _paymentConfirmationListener = _firestore.ListenDocument<MembershipFee>(
            $"groups/{group.Id}/membershipFees/{_payingFeeId}",
            fee =>
            {
                if (fee is { IsPaid: true })
                {
                    // stopped before setting Paid, so the pending timeout is cancelled and cannot
                    // later report StillConfirming for a fee already confirmed.
                    StopWaitingForConfirmation();
                    PaymentPhase = PaymentPhase.Paid;
                }
            },
            error => PaymentErrorMessage = error.Message);
        var cts = new CancellationTokenSource();
        // kept in a field so StopWaitingForConfirmation can cancel this exact delay.
        _paymentTimeoutCts = cts;
        System.Threading.Tasks.Task.Delay(System.TimeSpan.FromSeconds(30), cts.Token).ContinueWith(
            t =>
            {
                // only a timer that is still current acts. A cancelled wait, or a phase already
                // moved to Paid, Failed or Idle, must not be overwritten by StillConfirming.
                if (t.IsCanceled || PaymentPhase != PaymentPhase.Processing)
                {
                    return;
                }
                PaymentPhase = PaymentPhase.StillConfirming;
            },
            System.Threading.CancellationToken.None,
            System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion,
            System.Threading.Tasks.TaskScheduler.Default);
    }

    private void StopWaitingForConfirmation()
    {
        _paymentConfirmationListener?.Dispose();
        _paymentConfirmationListener = null;
        _paymentTimeoutCts?.Cancel();
        _paymentTimeoutCts = null;
    }

    [RelayCommand]
    private void ResetPayment()
    {
        StopWaitingForConfirmation();
        PaymentPhase = PaymentPhase.Idle;
        PaymentErrorMessage = null;
        // with no paying id, a late outcome call cannot start a confirmation listener until the
        // next prepare.
        _payingFeeId = null;
    }

    private async Task MutateAsync(System.Func<Task> action)
    {
        // clears the last mutation error, so a success does not keep showing an old message.
        ErrorMessage = null;
        try
        {
            await action();
        }
        catch (System.Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    public void Dispose()
    {
        Session.PropertyChanged -= Session_PropertyChanged;
        _allFeesListener?.Dispose();
        _myFeesListener?.Dispose();
        // also stops any pending payment confirmation and its timer, not only the two fee
        // listeners.
        StopWaitingForConfirmation();
    }
}
