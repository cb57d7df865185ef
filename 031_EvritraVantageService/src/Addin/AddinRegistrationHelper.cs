/*
 * Initializes event subscription for every subscribed addin by casting each one to UpdateComponent
 * and fetching its EventAgent by name; any exception from the cast or the agent reaches the caller
 * of RegisterAddins.
 */
using Evritra.VantageService.ContractHandler.EventPump;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Subscription;

namespace Evritra.VantageService.Addin
{
    public class AddinRegistrationHelper
    {
        public static void RegisterAddins()
        {
            SubscribeEventsForAddins();
        }

        private static void SubscribeEventsForAddins()
        {
            var addins = SubscriptionManager.GetAllAddins();

            foreach (var addin in addins)
            {
                EventAgent agent = EventAgent.GetAgent(((UpdateComponent)addin).Name);
                agent.InitializeEventSubscription();
            }
        }
    }
}
