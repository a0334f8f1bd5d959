/*
 * Exposes an external action collection to the client as a typed web view that signals through
 * Update and TearDown events. Update fires when the item list changes, when any action's name or
 * icon type changes, when the server requests an update and after a deletion. Adding first runs
 * authentication against the collection and sends a client script only if a context comes back.
 * GetServices projects the model into name, icon name and node id for the client.
 */
namespace Elteno.Dxp.Web.Actions
{
    using System.Linq;
    using Elteno.Dxp.Application.Actions;
    using Elteno.Dxp.Data.Access.AddData;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Web.Forms.Visuals.Configuration;
    using Elteno.Dxp.Web.Typed;

    internal sealed class ActionsFlyoutWebView : TypedWebView<ExternalActionCollection, IdInitSettings>
    {
        [TypedEvents]
        public static class Events
        {
            public static readonly TypedEvent Update = new TypedEvent(nameof(Update));

            public static readonly TypedEvent TearDown = new TypedEvent(nameof(TearDown));
        }

        private readonly AddDataEngine addDataEngine;

        public ActionsFlyoutWebView(ExternalActionCollection model, AddDataEngine addDataEngine, bool initializeChildren = false) : base(model, initializeChildren)
        {
            this.addDataEngine = addDataEngine;
            // One handler covers all three change sources returned by GetActionsTrigger.
            AddEventHandler(OnChanged, GetActionsTrigger(model));
        }

        internal static Trigger GetActionsTrigger(ExternalActionCollection externalActionCollection)
        {
            // Firing any of these three triggers raises the composite; other property changes on
            // actions or icons do not raise Update.
            return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(externalActionCollection, ExternalActionCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(externalActionCollection, typeof(ExternalAction), ExternalAction.PropertyNames.Name),
                Trigger.CreateSubTreeTrigger(externalActionCollection, typeof(ExternalAction.ActionIcon), ExternalAction.ActionIcon.PropertyNames.IconType));
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
            OnChanged();
        }

        private void OnChanged()
        {
            TriggerEvent(Events.Update);
        }

        public void TearDown()
        {
            TriggerEvent(Events.TearDown);
        }

        [Modify]
        public void DeleteAction(Service service)
        {
            // Actions are matched by document node id; if several share it, only the first is
            // removed. Update then fires so the client reloads the list.
            Model.Remove(Model.FirstOrDefault(action => action.DocumentNodeId == service.NodeId));
            OnChanged();
        }

        [Modify]
        public void AddNewAction()
        {
            TibcoMeshAuthTokenController.Authenticate(
                Model,
                null,
                true,
                addDataEngine.Context.AddDataController,
                context =>
                {
                    // A null context means authentication produced nothing to add, so no script is
                    // sent.
                    if (context == null)
                    {
                        return;
                    }
                    // The context's JSON becomes the argument of the client call, and Update sends
                    // the script.
                    var script = "Elteno.Application.addExternalAction(" + context.ToJson() + ");";
                    Update(script);
                }
            );
        }

        [Read]
        public Services GetServices()
        {
            // Services keep the model's order, one per action.
            return new Services(Model.Select(item => new Service(item.Name, item.Icon.ActionIconName, item.DocumentNodeId)).ToArray());
        }

        /// <inheritdoc />
        public override string InitializationFunction => "Elteno.Application.ActionsFlyout.initialize";

        /// <inheritdoc />
        public override IdInitSettings InitializationArg => new IdInitSettings { Id = Id };
    }
}
