/*
 * Installed items share a read-only name and a settable payment method.
 */
namespace TTCleanStates.Model.Interface
{
    public interface IEntitlementInstalledItem
    {
        string Name { get; }
        string PaymentMethod { get; set; }
    }
}
