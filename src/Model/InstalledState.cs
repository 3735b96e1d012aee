/*
 * Represents one installed entitlement item whose name and state are fixed by the constructor. The
 * payment method stays writable, since the shared interface declares a setter for it.
 */
using System;
using TTCleanStates.Model.Interface;

namespace TTCleanStates.Model
{
    public class InstalledState : IEntitlementInstalledItem
    {
        public InstalledState(string name, string state, string paymentMethod)
        {
            this.state = state;
            this.name = name;
            this.paymentMethod = paymentMethod;
        }

        private string state;

        public string State
        {
            get { return state; }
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

        /// <summary>
        /// A null, empty or whitespace state is an error. Otherwise only a state beginning with
        /// "S2021" passes, so "S2021CA" gives false and "S2020CA" gives true.
        /// </summary>
        public bool IsError
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.state))
                {
                    return true;
                }
                else if (state.StartsWith("S2021"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
