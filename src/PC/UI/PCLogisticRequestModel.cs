/*
 * Holds one logistic request and raises EventLogisticRequestReadyToAssign once it has an executor
 * or a provider; when neither exists yet, it waits on the request's provider-set event and checks
 * again then.
 */
using PC.Logistics;

namespace PC.UI
{
    public class PCLogisticRequestModel
    {
        public PCLogisticRequest Request;

        public System.Action<PCLogisticRequestModel> EventLogisticRequestReadyToAssign;

        public void SetRequest(PCLogisticRequest request)
        {
            Request = request;

            if (Request.Executor)
            {
                EventLogisticRequestReadyToAssign?.Invoke(this);
            }
            else
            {
                RefreshProvider();
            }
        }

        private void RefreshProvider()
        {
            // Unsubscribing first means repeated calls leave at most one subscription.
            Request.EventNonSerializedProviderSet -= RefreshProvider;

            if (Request.GetProvider() != null)
            {
                EventLogisticRequestReadyToAssign?.Invoke(this);
            }
            else
            {
                Request.EventNonSerializedProviderSet += RefreshProvider;
            }
        }
    }
}
