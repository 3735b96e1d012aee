/*
 * Represents an installed upgrade as a name, SKU and payment method taken from the constructor.
 * Only the payment method can change afterwards, because the shared interface requires a setter
 * for it.
 */
using TTCleanStates.Model.Interface;

namespace TTCleanStates.Model
{
    public class InstalledUpgrade : IEntitlementInstalledItem
    {
        public InstalledUpgrade(string name, string sku, string paymentMethod)
        {
            this.name = name;
            this.sku = sku;
            this.paymentMethod = paymentMethod;
        }

        private string sku;

        public string SKU
        {
            get { return sku; }
        }

        private string name;

        public string Name
        {
            get { return name; }
        }



        private string paymentMethod;

        public string PaymentMethod
        {
            get { return paymentMethod; }
            set { paymentMethod = value; }
        }
    }
}
