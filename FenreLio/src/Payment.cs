/*
 * Tracks one account's online payments. PaymentManager requests a payment link, wraps the result
 * in a Payment and keeps it by Id. Each Payment polls its state through an auto-refresh adapter
 * that wraps a session-refresh adapter around the state request, and it reacts only when the state
 * or description changes. On a change it may stop polling, raises PaymentSuccess for success
 * states and calls back into the manager. The manager refreshes the account's calculation state
 * once the payment reaches registered1c.
 */
using System;
using System.Collections.Generic;
using FenreLio.RequestAdapter;

namespace FenreLio
{
    public class Payment : IDisposable
    {

        internal Payment(PaymentManager manager, decimal amount, int id, string link, Account account, LoginRequestAdapter loginAdapter)
        {
            State = EPaymentState._new;
            Amount = amount;
            Id = id;
            Link = link;

            this.manager = manager;

            // Polling starts as soon as the object is built, because Enabled is set here.
            stateRefreshAdapter = new AutoRefreshRequestAdapter<SessionRefreshRequestAdapter<GetPaymentStateRequestAdapter>>(
                new SessionRefreshRequestAdapter<GetPaymentStateRequestAdapter>(account, loginAdapter,
                    new GetPaymentStateRequestAdapter(account, this)));
            stateRefreshAdapter.OnRefresh += StateRefreshAdapter_OnRefresh;
            stateRefreshAdapter.TimeInterval = 10000;
            stateRefreshAdapter.Enabled = true;

        }

        public event Action<Payment> PaymentSuccess;

        public decimal Amount { get; private set; }

        public int Id { get; private set; }

        public string Link { get; private set; }

        public string StateDescription { get; internal set; }

        public EPaymentState State { get; private set; }

        public override string ToString()
        {
            return string.Format("id:{0}, amount:{1}, status:{2}, desr:{3}", 
                Id, Amount, State.ToString(), StateDescription != null ? StateDescription : "");
        }

        public void RefreshStatus()
        {
            stateRefreshAdapter.Refresh();
        }

        /// <summary>
        /// Caps the auto-refresh adapter at 30 refreshes through its MaxRefreshCount.
        /// </summary>
        public void SetMaxRefreshCount()
        {
            stateRefreshAdapter.MaxRefreshCount = 30;
        }

        PaymentManager manager;

        /// <summary>
        /// Runs after each poll. canceled, registered1c and rejected stop polling; success does
        /// not. So a payment that goes to success and then to registered1c raises PaymentSuccess
        /// twice. An unchanged state and description is ignored, so repeated identical polls raise
        /// nothing.
        /// </summary>
        void StateRefreshAdapter_OnRefresh(IRequestAdapter dm)
        {
            // The inner adapter's State is cast straight to EPaymentState.
            var newState = (EPaymentState)stateRefreshAdapter.Inner.Inner.State;
            if(State != newState || StateDescription != stateRefreshAdapter.Inner.Inner.StateDescription)
            {
                State = newState;
                StateDescription = stateRefreshAdapter.Inner.Inner.StateDescription;

                if (State == EPaymentState.canceled 
                    || State == EPaymentState.registered1c 
                    || State == EPaymentState.rejected)
                {
                    stateRefreshAdapter.Enabled = false;
                }

                if (State == EPaymentState.success || State == EPaymentState.registered1c)
                {
                    PaymentSuccess?.Invoke(this);
                }

                manager.OnPaymentChangeState(this);
            }
        }

        public string SuccessLink { get; internal set; }

        public string FailLink { get; internal set; }

        public bool IsSuccessLinkActivated { get; private set; }

        public bool IsFailLinkActivated { get; private set; }

        /// <summary>
        /// Only sets the flag; nothing here clears it.
        /// </summary>
        public void SuccessLinkActivated()
        {
            IsSuccessLinkActivated = true;
        }

        public void FailLinkActivated()
        {
            IsFailLinkActivated = true;
        }

        AutoRefreshRequestAdapter<SessionRefreshRequestAdapter<GetPaymentStateRequestAdapter>> stateRefreshAdapter;

        public void Dispose()
        {
            stateRefreshAdapter.Dispose();
            PaymentSuccess = null;
        }
    }

    public class PaymentManager : IDisposable
    {
        LoginRequestAdapter loginAdapter;
        Account account;

        internal PaymentManager(Account account, LoginRequestAdapter loginAdapter)
        {
            this.account = account;
            this.loginAdapter = loginAdapter;
        }

        Dictionary<int, Payment> payments = new Dictionary<int, Payment>();

        /// <summary>
        /// Returns null when no payment with this Id was created.
        /// </summary>
        public Payment GetPayment(int id)
        {
            Payment result = null;
            if (payments.TryGetValue(id, out result))
            {
                return result;
            }
            return null;
        }

        public delegate void CreatePaymentSuccessCallback(Payment payment);
        public event CreatePaymentSuccessCallback CreatePaymentSuccess;

        public delegate void CratePaymentErrorCallback(decimal amount, int errCode, string error);
        public event CratePaymentErrorCallback CreatePaymentError;

        /// <summary>
        /// Because it is async void, callers can't await it or catch its exceptions; the outcome
        /// arrives only through CreatePaymentSuccess or CreatePaymentError.
        /// </summary>
        public async void CreateNewPayment(decimal amount)
        {
            var request = new SessionRefreshRequestAdapter<GetPaymentLinkRequestAdapter>(account, loginAdapter,
                new GetPaymentLinkRequestAdapter(account, amount));

            await request.Refresh();
            if (request.Status == EDataStatus.ready)
            {
                CreatePayment(amount, request.Inner.PaymentId, request.Inner.PaymentLink, request.Inner.SuccessLink, request.Inner.FailLink);
            }
            else
            {
                CreatePaymentError?.Invoke(amount, request.ErrorCode, request.ErrorMessage);
            }
        }

        void CreatePayment(decimal amount, int paymentId, string paymentLink, string successLink, string failLink)
        {
            var p = new Payment(this, amount, paymentId, paymentLink, account, loginAdapter);
            p.SuccessLink = successLink;
            p.FailLink = failLink;
            // Dictionary.Add throws if a payment with this Id already exists.
            payments.Add(p.Id, p);
            CreatePaymentSuccess?.Invoke(p);
        }

        internal void OnPaymentChangeState(Payment payment)
        {
            if(payment.State == EPaymentState.registered1c)
            {
                // The refresh is started without awaiting.
                account.RefreshCalcState();
            }
        }

        /// <summary>
        /// Detaches listeners first, then disposes each payment, which stops its polling.
        /// </summary>
        public void Dispose()
        {
            CreatePaymentError = null;
            CreatePaymentSuccess = null;
            foreach(var kp in payments)
            {
                kp.Value.Dispose();
            }
            payments.Clear();
        }
    }
}
