/*
 * Stages of a payment, from idle through processing to paid, failed or still confirming.
 */
namespace Zentevio.Core.ViewModels.Finance;

public enum PaymentPhase
{
    Idle,
    Preparing,
    Processing,
    Paid,
    StillConfirming,
    Failed,
}
